/*
 * Popup page that shows a base64-encoded image and closes itself when its button is clicked.
 */
using Talreren.App.Forms.Converters;

using Rg.Plugins.Popup.Services;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePage
    {
        public ImagePage(string base64Image) {
            InitializeComponent();
            // The converter is called directly, without a binding, to turn the string into an
            // image source.
            Image.Source = (ImageSource)new Base64toImageConverter().Convert(base64Image, null, null, null);
        }

        private void ImageButton_Clicked(object sender, EventArgs e) {
            PopupNavigation.PopAsync();
        }
    }
}
