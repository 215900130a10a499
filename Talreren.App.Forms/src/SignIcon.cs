/*
 * An image that, on tap, finds the one InkView among its parent Grid's children and calls its
 * click handler with null arguments.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    public class SignIcon : Image
    {
        public SignIcon()
        {
            this.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => {
                ((Parent as Grid).Children.Single(x => x.GetType() == typeof(InkView)) as InkView).InkView_Clicked(null,null);
            })  });
        }
    }
}
