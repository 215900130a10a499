/*
 * Frame subclass whose content comes from its XAML, compiled at build time.
 */
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class MultiLineTextBoxCell : Frame
  {
    public MultiLineTextBoxCell()
    {
      // Builds the XAML-declared views; without this the frame stays empty.
      InitializeComponent();
    }
  }
}
