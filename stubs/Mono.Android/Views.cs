// Stand-in for Mono.Android (Android is not on this machine): URIs, colours and the activity's window settings.
using System;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string value;

        private Uri(string value)
        {
            this.value = value;
        }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
            {
                throw new ArgumentNullException(nameof(uriString));
            }
            return new Uri(uriString);
        }

        public string Scheme
        {
            get
            {
                var colon = value.IndexOf(':');
                return colon > 0 ? value.Substring(0, colon) : null;
            }
        }

        public override string ToString() => value;
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((byte)red, (byte)green, (byte)blue, (byte)alpha);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}

namespace Android.Views
{
    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    // A touch on a view, at a point in pixels from the view's top left corner.
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        /// <summary>
        /// Built directly here, whereas Android offers no such constructor and makes events through
        /// MotionEvent.Obtain.
        /// </summary>
        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; }

        public float GetX() => x;

        public float GetY() => y;
    }

    public class View : Java.Lang.Object
    {
        public virtual bool OnTouchEvent(MotionEvent e) => false;
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10
    }

    public sealed class Window : Java.Lang.Object
    {
        public Android.Graphics.Color StatusBarColor { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        /// <summary>
        /// These setters only record the colour and the mode so they can be read back; on Android
        /// the same calls change the status bar and how the window reacts to the keyboard.
        /// </summary>
        public void SetStatusBarColor(Android.Graphics.Color color)
        {
            StatusBarColor = color;
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }
    }
}

namespace Android.Util
{
    // Only named by a using directive; the namespace must exist.
    internal static class NamespacePlaceholder
    {
    }
}
