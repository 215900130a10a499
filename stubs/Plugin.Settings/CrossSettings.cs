// Stand-in for Xam.Plugins.Settings (not served): a key/value store kept in settings.json of the device folder.
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>
    /// Values of every type are kept as invariant-culture text in one JSON object, where the plugin
    /// on Android keeps them in the app's shared preferences. Reading a key as another type parses
    /// that text, so a key set with the int 3 reads back as the long 3.
    /// </summary>
    internal class FileSettings : ISettings
    {
        private readonly object gate = new object();
        private Dictionary<string, string> values;
        private string loadedFrom;

        // The device folder is given by the host (TALREREN_DEVICE_DIR); a "device" folder in the
        // current directory otherwise. The file is read again when that folder changes.
        private static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("TALREREN_DEVICE_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.CurrentDirectory, "device");
                return Path.Combine(Path.GetFullPath(folder), "settings.json");
            }
        }

        private Dictionary<string, string> Load()
        {
            var path = FilePath;
            if (values == null || loadedFrom != path)
            {
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                loadedFrom = path;
            }
            return values;
        }

        private string Get(string key)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        // Every change is written at once, so a restart sees it. A null value removes the key.
        private bool Set(string key, string value)
        {
            lock (gate)
            {
                var map = Load();
                if (value == null)
                    map.Remove(key);
                else
                    map[key] = value;

                Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
                var temp = loadedFrom + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(map, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, loadedFrom, true);
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Get(key) ?? defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            return bool.TryParse(Get(key), out var result) ? result : defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public long GetValueOrDefault(string key, long defaultValue)
        {
            return long.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public double GetValueOrDefault(string key, double defaultValue)
        {
            return double.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            return Set(key, value);
        }

        public bool AddOrUpdateValue(string key, bool value)
        {
            return Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool AddOrUpdateValue(string key, int value)
        {
            return Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool AddOrUpdateValue(string key, long value)
        {
            return Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public bool AddOrUpdateValue(string key, double value)
        {
            return Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}
