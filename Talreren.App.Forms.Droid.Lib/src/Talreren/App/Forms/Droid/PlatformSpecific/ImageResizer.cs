using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Talreren.App.Core.PlatformSpecific;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.Droid.PlatformSpecific.ImageResizer))]
namespace Talreren.App.Forms.Droid.PlatformSpecific
{
    /// <summary>
    /// Scales a photo down to maxPixels on its longest side (ImageResizerHelper) and sends it as JPEG;
    /// bytes that are no image are kept as they are.
    /// </summary>
    public class ImageResizer : IImageResizer
    {
        public Task<byte[]> ResizeImage(byte[] imageData, int maxPixels)
        {
            var original = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            if (original == null)
            {
                return Task.FromResult(imageData);
            }
            var size = ImageResizerHelper.GetSize(maxPixels, original.Width, original.Height);
            var resized = Bitmap.CreateScaledBitmap(original, size.Width, size.Height, true);
            using (var stream = new MemoryStream())
            {
                resized.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                return Task.FromResult(stream.ToArray());
            }
        }
    }
}
