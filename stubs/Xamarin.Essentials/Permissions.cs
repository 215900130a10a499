// Stand-in for Xamarin.Essentials (served only as a throwing reference build): permissions kept per name in permissions.json of the device folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        private static readonly object gate = new object();
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        public abstract class BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        // A permission that was never granted reads as Denied, as on Android.
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            lock (gate)
            {
                return Task.FromResult(Load().TryGetValue(typeof(TPermission).Name, out var status) ? status : PermissionStatus.Denied);
            }
        }

        // The request is answered as by a user who taps Allow; the answer is kept.
        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            lock (gate)
            {
                var states = Load();
                states[typeof(TPermission).Name] = PermissionStatus.Granted;
                var path = DeviceFolder.GetPath("permissions.json");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(states, options));
                return Task.FromResult(PermissionStatus.Granted);
            }
        }

        private static Dictionary<string, PermissionStatus> Load()
        {
            var path = DeviceFolder.GetPath("permissions.json");
            if (!File.Exists(path))
                return new Dictionary<string, PermissionStatus>();
            return JsonSerializer.Deserialize<Dictionary<string, PermissionStatus>>(File.ReadAllText(path), options) ?? new Dictionary<string, PermissionStatus>();
        }
    }
}
