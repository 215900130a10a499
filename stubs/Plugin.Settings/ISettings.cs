// Stand-in for Xam.Plugins.Settings (not served): the settings contract this app calls.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        bool GetValueOrDefault(string key, bool defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        long GetValueOrDefault(string key, long defaultValue);

        double GetValueOrDefault(string key, double defaultValue);

        bool AddOrUpdateValue(string key, string value);

        bool AddOrUpdateValue(string key, bool value);

        bool AddOrUpdateValue(string key, int value);

        bool AddOrUpdateValue(string key, long value);

        bool AddOrUpdateValue(string key, double value);
    }
}
