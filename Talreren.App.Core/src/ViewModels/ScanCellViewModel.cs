using System.Windows.Input;
using Talreren.App.Core.Model;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// A code read with the camera's barcode scanner (ZXing, set up by the Android activity); a
    /// cancelled scan leaves the value as it was.
    /// </summary>
    public class ScanCellViewModel : FormCellViewModel
    {
        private bool scanning;

        public ScanCellViewModel(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page) : base(metadata, data, entity, item, page)
        {
        }

        public ICommand ScanCommand => new Command(async () =>
        {
            if (scanning)
            {
                return;
            }
            scanning = true;
            try
            {
                var result = await new ZXing.Mobile.MobileBarcodeScanner().Scan();
                if (!string.IsNullOrEmpty(result?.Text))
                {
                    Value = result.Text;
                }
            }
            finally
            {
                scanning = false;
            }
        });
    }
}
