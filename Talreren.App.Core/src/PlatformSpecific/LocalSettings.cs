/*
 * Exposes persistent app settings as static properties over the Plugin.Settings store, each stored
 * under its own property name and returning a fixed default while unset. Most are plain get and
 * set, but a few add rules: SessionExpiration keeps an int as text, KeepConnected clears the
 * session when turned off, WsServiceUriBase falls back to a built-in base URI when empty, and
 * Users keeps a JSON string array that AddUser and RemoveUser maintain in lower case.
 */
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using System;
using System.Linq;

namespace Talreren.App.Core.PlatformSpecific
{
    public class LocalSettings
    {
        /// <summary>
        /// Keys come from nameof, so renaming a property changes its key and orphans the value
        /// already stored under the old name.
        /// </summary>
        static ISettings AppSettings => Plugin.Settings.CrossSettings.Current;

        public static string SessionLogin
        {
            get { return AppSettings.GetValueOrDefault(nameof(SessionLogin), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(SessionLogin), value); }
        }

        /// <summary>
        /// Holds the password only in the form IStringProtection gives, as SessionId does.
        /// </summary>
        public static string SessionPassword
        {
            get { return AppSettings.GetValueOrDefault(nameof(SessionPassword), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(SessionPassword), value); }
        }

        /// <summary>
        /// A null, empty or whitespace SessionId all mean no session.
        /// </summary>
        public static bool HasSession => !string.IsNullOrWhiteSpace(SessionId);

        public static string SessionId
        {
            get { return AppSettings.GetValueOrDefault(nameof(SessionId), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(SessionId), value); }
        }

        public static int? SessionExpiration
        {
            get
            {
                var value = AppSettings.GetValueOrDefault(nameof(SessionExpiration), string.Empty);
                // Stored as text: "3600" reads back as 3600, while an empty or unparsable value
                // reads as null.
                return int.TryParse(value, out var result) ? (int?)result : null;
            }
            // Setting null stores an empty string, which the getter maps back to null.
            set { AppSettings.AddOrUpdateValue(nameof(SessionExpiration), value == null ? string.Empty : value.ToString()); }
        }

        public static bool KeepConnected
        {
            // Defaults to true while nothing is stored.
            get { return AppSettings.GetValueOrDefault(nameof(KeepConnected), true); }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(KeepConnected), value);
                // Turning this off also clears a present SessionId, so HasSession becomes false;
                // turning it on leaves the session untouched.
                if (!value && !string.IsNullOrWhiteSpace(SessionId))
                    SessionId = null;
            }
        }

        public static string WsServiceUriBase
        {
            get
            {
                var str = AppSettings.GetValueOrDefault(nameof(WsServiceUriBase), string.Empty);
                // An empty stored value, including one set explicitly, falls back to the built-in
                // base URI, so clearing the setting restores the default.
                return string.IsNullOrEmpty(str) ? "https://serv.example/webapi/api/" : str;
            }
            set { AppSettings.AddOrUpdateValue(nameof(WsServiceUriBase), value); }
        }

        public static string RadarPosition
        {
            get { return AppSettings.GetValueOrDefault(nameof(RadarPosition), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(RadarPosition), value); }
        }

        /// <summary>
        /// Dernière UE utilisé
        /// </summary>
        public static string LastUiIso
        {
            get { return AppSettings.GetValueOrDefault(nameof(LastUiIso), null); }
            set { AppSettings.AddOrUpdateValue(nameof(LastUiIso), value); }
        }

        public static int Compression
        {
            get { return AppSettings.GetValueOrDefault(nameof(Compression), 25); }
            set { AppSettings.AddOrUpdateValue(nameof(Compression), value); }
        }

        public static string UserId
        {
            // Null while unset; GenericSaveAndLoad.IsInvalid compares the net cache name against
            // it.
            get { return AppSettings.GetValueOrDefault(nameof(UserId), (string)null); }
            set { AppSettings.AddOrUpdateValue(nameof(UserId), value); }
        }

        public static string LastUid
        {
            get { return AppSettings.GetValueOrDefault(nameof(LastUid), (string)null); }
            set { AppSettings.AddOrUpdateValue(nameof(LastUid), value); }
        }

        public static double LastKnownLatitude
        {
            // Defaults to 0.0, so an unset position cannot be told apart from a stored 0.0.
            get { return AppSettings.GetValueOrDefault(nameof(LastKnownLatitude), 0.0); }
            set { AppSettings.AddOrUpdateValue(nameof(LastKnownLatitude), value); }
        }

        public static double LastKnownLongitude
        {
            get { return AppSettings.GetValueOrDefault(nameof(LastKnownLongitude), 0.0); }
            set { AppSettings.AddOrUpdateValue(nameof(LastKnownLongitude), value); }
        }

        public static bool FirstInstall
        {
            get { return AppSettings.GetValueOrDefault(nameof(FirstInstall), true); }
            set { AppSettings.AddOrUpdateValue(nameof(FirstInstall), value); }
        }

        public static string SelectedCountries
        {
            get { return AppSettings.GetValueOrDefault(nameof(SelectedCountries), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(SelectedCountries), value); }
        }

        public static long LastActivityDate
        {
            get { return AppSettings.GetValueOrDefault(nameof(LastActivityDate), 0L); }
            set { AppSettings.AddOrUpdateValue(nameof(LastActivityDate), value); }
        }

        public static bool UseShell
        {
            get { return AppSettings.GetValueOrDefault(nameof(UseShell), false); }
            set { AppSettings.AddOrUpdateValue(nameof(UseShell), value); }
        }

        public static string LatestVersionNumber
        {
            get { return AppSettings.GetValueOrDefault(nameof(LatestVersionNumber), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(LatestVersionNumber), value); }
        }

        public static string SkippedLatestVersionNumber
        {
            get { return AppSettings.GetValueOrDefault(nameof(SkippedLatestVersionNumber), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(SkippedLatestVersionNumber), value); }
        }

        public static string[] Users
        {
            get
            {
                // The store holds a JSON string array; a missing value, invalid JSON or the
                // literal null all read back as an empty array, so callers never get null.
                var serializedUsers = AppSettings.GetValueOrDefault(nameof(Users), (string)null);
                if (serializedUsers != null)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<string[]>(serializedUsers) ?? Array.Empty<string>();
                    }
                    catch
                    {
                    }
                }

                return Array.Empty<string>();
            }

            set
            {
                // Assigning null stores the JSON text null, which the getter turns into an empty
                // array.
                var serialized = JsonConvert.SerializeObject(value);
                AppSettings.AddOrUpdateValue(nameof(Users), serialized);
            }
        }

        public static void AddUser(string user)
        {
            // Each call reads the whole list, changes it and writes all of it back. Names are
            // compared and stored in lower case under the current culture, so adding Abc when abc
            // is present does nothing; null is ignored.
            var list = Users.ToList();
            if (user != null && !list.Contains(user.ToLower()))
            {
                list.Add(user.ToLower());
                Users = list.ToArray();
            }
        }

        public static void RemoveUser(string user)
        {
            var list = Users.ToList();
            if (user != null && list.Contains(user.ToLower()))
            {
                // List.Remove drops only the first match; AddUser keeps names unique, so that is
                // the only match unless Users was assigned with duplicates.
                list.Remove(user.ToLower());
                Users = list.ToArray();
            }
        }
    }
}
