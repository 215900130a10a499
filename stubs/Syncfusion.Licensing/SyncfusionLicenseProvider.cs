// Stand-in for Syncfusion.Licensing (not served): keeps the key it is given; no key is ever valid, so the licence check stays in force.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
        }

        // This stand-in accepts no key.
        public static bool ValidateLicense()
        {
            return false;
        }
    }
}
