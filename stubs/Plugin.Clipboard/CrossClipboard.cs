// Stand-in for Xam.Plugins.Clipboard (not served): the clipboard this app writes to, kept in process.
namespace Plugin.Clipboard.Abstractions
{
    public interface IClipboard
    {
        void SetText(string text);
    }
}

namespace Plugin.Clipboard
{
    using Plugin.Clipboard.Abstractions;

    public static class CrossClipboard
    {
        public static IClipboard Current { get; } = new ProcessClipboard();
    }

    internal class ProcessClipboard : IClipboard
    {
        private string text;

        public void SetText(string text)
        {
            this.text = text;
        }
    }
}
