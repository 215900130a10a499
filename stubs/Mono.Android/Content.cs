// Stand-in for Mono.Android (Android is not on this machine): contexts, intents, broadcast receivers and their flags.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    [Flags]
    public enum ReceiverFlags
    {
        NotExported = 4
    }

    public abstract class Context : Java.Lang.Object
    {
        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private static readonly ApplicationInfo applicationInfo = new ApplicationInfo();
        private static readonly PackageManager packageManager = new PackageManager();

        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        // Raised when an activity outside the app is started (a browser, the dialer, a mail app); the host reports it.
        public static event Action<Intent> ActivityStarted;

        // One app runs in the process, so every context shares its package.
        public ApplicationInfo ApplicationInfo => applicationInfo;

        public PackageManager PackageManager => packageManager;

        public virtual void StartActivity(Intent intent)
        {
            ActivityStarted?.Invoke(intent);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags)
        {
            lock (receivers)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.Key == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        // Delivers the intent, on the main thread, to every receiver registered for its action.
        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (receivers)
            {
                targets = receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
            }
            foreach (var receiver in targets)
            {
                Looper.MainLooper.Post(() => receiver.OnReceive(this, intent));
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;

        public override string ToString() => Action + (Data == null ? "" : " " + Data) + string.Concat(extras.Select(e => " " + e.Key + "=" + e.Value));
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly string action;

        public IntentFilter(string action)
        {
            this.action = action;
        }

        public bool HasAction(string value) => action == value;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Signatures = 0x40
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        // The label the manifest gives the application; the host sets it from the head.
        public string NonLocalizedLabel { get; set; }

        public string LoadLabel(PackageManager pm) => NonLocalizedLabel ?? PackageName;
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        // The apps outside this one (browser, dialer, mail) are the host's: an intent that names data with a
        // scheme resolves to one activity, which the host reports when it is started.
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            return intent?.Data?.Scheme != null ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
        }
    }
}
