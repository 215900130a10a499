// Stand-in for Xamarin.GooglePlayServices.Tasks and Xamarin.Firebase.Messaging (not served): the push token, made once per device folder and kept there.
using System;
using System.IO;

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> work)
        {
            Work = work;
        }

        internal System.Threading.Tasks.Task<Java.Lang.Object> Work { get; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static System.Threading.Tasks.Task<Java.Lang.Object> ToAwaitableTask(this Android.Gms.Tasks.Task task) => task.Work;
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        // The token names this installation: made at the first request and kept in firebase-token.txt of the
        // device folder (TALREREN_DEVICE_DIR), so removing the folder gives a new one.
        public Android.Gms.Tasks.Task GetToken()
        {
            return new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.Run<Java.Lang.Object>(() =>
            {
                var folder = Environment.GetEnvironmentVariable("TALREREN_DEVICE_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.CurrentDirectory, "device");
                }
                var path = Path.Combine(Path.GetFullPath(folder), "firebase-token.txt");
                lock (Instance)
                {
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllText(path, Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"));
                    }
                    return new Java.Lang.String(File.ReadAllText(path).Trim());
                }
            }));
        }
    }
}
