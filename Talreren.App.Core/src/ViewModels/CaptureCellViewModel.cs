using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// A photo taken with the camera or chosen from the gallery, reduced to the upload size the
    /// user set (LocalSettings.Compression, a percentage of FullSize pixels on the longest side)
    /// and kept in the value as base64.
    /// </summary>
    public class CaptureCellViewModel : Image64CellViewModel
    {
        /// <summary>
        /// The longest side of a full-size photo (a 12-megapixel camera), which 100% keeps.
        /// </summary>
        private const int FullSize = 4000;

        private bool capturing;

        public CaptureCellViewModel(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page) : base(metadata, data, entity, item, page)
        {
        }

        public ICommand CaptureCommand => new Command(async () =>
        {
            if (capturing)
            {
                return;
            }
            capturing = true;
            try
            {
                await CaptureAsync();
            }
            catch (Exception ex)
            {
                // No camera, or the permission refused: the value stays as it was.
                await DisplayAlert(AppResources.Warning, ex.Message, AppResources.Ok);
            }
            finally
            {
                capturing = false;
            }
        });

        private async Task CaptureAsync()
        {
            var choice = await DisplayActionSheet(Label, AppResources.Cancel, null, AppResources.TakePhoto, AppResources.ChoosePhoto);
            FileResult photo = null;
            if (choice == AppResources.TakePhoto)
            {
                photo = await MediaPicker.CapturePhotoAsync();
            }
            else if (choice == AppResources.ChoosePhoto)
            {
                photo = await MediaPicker.PickPhotoAsync();
            }
            if (photo == null)
            {
                return;
            }

            byte[] bytes;
            using (var stream = await photo.OpenReadAsync())
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                bytes = memory.ToArray();
            }

            // Without a resizer on the platform the photo is kept as it is.
            var resizer = DependencyService.Get<IImageResizer>();
            if (resizer != null)
            {
                var maxPixels = FullSize * Math.Max(1, Math.Min(LocalSettings.Compression, 100)) / 100;
                bytes = await resizer.ResizeImage(bytes, maxPixels) ?? bytes;
            }
            ImageBase64 = Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Shows the record's image (the server's Image of uid, read from the network cache) as
        /// the value the form opened with. Nothing changes when there is none.
        /// </summary>
        public async Task LoadImage(string uid)
        {
            var result = await AllServices.MainService.GetImageAsync(uid, CacheStrategy.Default, CancellationToken.None);
            if (!result.HasResult)
            {
                return;
            }
            var bytes = await AllServices.NetCache.ReadFileContentAsBytesAsync(result.Result.Name);
            if (bytes == null || bytes.Length == 0)
            {
                return;
            }
            originalValue = value = Convert.ToBase64String(bytes);
            RaisePropertyChanged(nameof(ImageBase64));
            RaisePropertyChanged(nameof(Modified));
        }
    }
}
