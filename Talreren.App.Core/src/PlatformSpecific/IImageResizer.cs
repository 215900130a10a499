/*
 * Asynchronously resizes image bytes within a maxPixels limit and returns the new bytes.
 */
using System.Threading.Tasks;

namespace Talreren.App.Core.PlatformSpecific
{
    public interface IImageResizer
    {
        Task<byte[]> ResizeImage(byte[] imageData, int maxPixels);
    }
}
