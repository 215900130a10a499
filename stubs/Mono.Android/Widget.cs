// Stand-in for Android.Widget (Mono.Android): the toast, whose messages the host shows.
using System.Collections.Generic;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast : Java.Lang.Object
    {
        /// <summary>
        /// Every message shown, oldest first; the host prints and clears them.
        /// </summary>
        public static List<string> Shown { get; } = new List<string>();

        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(text);
            }
        }
    }
}
