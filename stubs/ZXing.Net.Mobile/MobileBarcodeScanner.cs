// Stand-in for ZXing.Net.Mobile (not served): the barcode scanner.
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    /// <summary>
    /// The code in front of the camera is the one the host offers (NextCode); without one the
    /// user cancelled the scan.
    /// </summary>
    public class MobileBarcodeScanner
    {
        public static string NextCode { get; set; }

        public static void Initialize(object application)
        {
        }

        public Task<Result> Scan()
        {
            var code = NextCode;
            NextCode = null;
            return Task.FromResult(code == null ? null : new Result(code));
        }
    }
}

namespace ZXing
{
    public class Result
    {
        public Result(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
