// Stand-in for Mono.Android (Android is not on this machine): the Java base object, Java strings and the default locale.
using System;
using System.Globalization;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        // The constructor Android uses when it wraps an object the Java side made; there is no Java side here.
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public void Dispose()
        {
        }
    }

    public sealed class String : Object
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly CultureInfo culture;

        private Locale(CultureInfo culture)
        {
            this.culture = culture;
        }

        // The process's current UI culture stands for the device's language setting.
        public static Locale Default => new Locale(CultureInfo.CurrentUICulture);

        // A device always has a language: without one set (the invariant culture), Android's default, English.
        public string ISO3Language => string.IsNullOrEmpty(culture.Name) ? "eng" : culture.ThreeLetterISOLanguageName;
    }
}
