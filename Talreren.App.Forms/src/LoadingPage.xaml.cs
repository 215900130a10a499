/*
 * Startup screen that prepares the app's caches and localization before handing over to the real
 * main page. When it appears, it initializes the flag, network and localization caches, seeds the
 * localization cache from embedded resources, and reads the cached app config. It then starts a
 * background refresh of the text resources and a latest-version lookup, and may offer an update.
 * Last, it shows either the message queued through SetUid or the normal main page, dropping the
 * session first if it has expired.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Talreren.App.Core.CountryFlag;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Talreren.App.Core.Services;
using Talreren.App.Core.WsModel;
using Plugin.LatestVersion;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Label = Xamarin.Forms.Label;
using ListView = Xamarin.Forms.ListView;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        /// <summary>
        /// Pending message target set by SetUid; both fields must be non-null for the message path
        /// to be taken.
        /// </summary>
        string _uid;
        string _message;

        public LoadingPage()
        {
            Visual = VisualMarker.Material;
            InitializeComponent();
            label.Text = AppResources.Loading_metadata;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The network cache is initialized before it is moved into the user's subfolder, and
            // localization files are seeded before AppResources is refreshed and MainService is
            // initialized.
            await CountryFlagService.Init();
            await AllServices.NetCache.InitAsync();
            if (LocalSettings.UserId != null)
            {
                await AllServices.NetCache.MoveToSubFolderAsync(LocalSettings.UserId);
            }

            await AllServices.LocalizationCache.InitAsync();
            var config = await CopyEmbededResourcesToCache();

            AppResources.ResourceManager.Refresh();

            await AllServices.MainService.InitAsync();
            SessionManager.Instance.StartTrackSessionAsync();
            // Not awaited, so the main page is shown while the server config and changed language
            // files are still being fetched; a null config means no language is compared or
            // downloaded.
            Task.Run(delegate { SyncTextResources(config); });
            // Not awaited: the update prompt below reads the version number stored by this task,
            // which may still be the one saved on an earlier launch.
            Task.Run(async () =>
            {
                string latestVersionName =  await CrossLatestVersion.Current.GetLatestVersionNumber();
                LocalSettings.LatestVersionNumber = latestVersionName;
                return latestVersionName;
            });

            // The prompt is skipped when no latest version is known or the user chose to skip
            // exactly this version number.
            if (!String.IsNullOrWhiteSpace(LocalSettings.LatestVersionNumber) && LocalSettings.LatestVersionNumber != LocalSettings.SkippedLatestVersionNumber)
            {
                var currentInstalledVersion = ProductVersion.Parse(CrossLatestVersion.Current.InstalledVersionNumber);
                var latestVersion = ProductVersion.Parse(LocalSettings.LatestVersionNumber);
                if (currentInstalledVersion is not null && latestVersion is not null && currentInstalledVersion.IsNewer(latestVersion))
                {
                    // The returned choice is matched against the same localized strings that were
                    // passed in as the buttons.
                    string choice = await DisplayActionSheet(string.Format(AppResources.ThereIsAnUpdate, LocalSettings.LatestVersionNumber), null, null, AppResources.Update, AppResources.RemindMeLater, AppResources.SkipThisVersion);
                    if (choice == AppResources.Update)
                    {
                        CrossLatestVersion.Current.CountryCode = "fr";
                        await CrossLatestVersion.Current.OpenAppInStore();
                    }
                    else if (choice == AppResources.RemindMeLater)
                    {
                        // do nothing :)
                    }
                    else if (choice == AppResources.SkipThisVersion)
                    {
                        // Storing the version here suppresses the prompt until a different latest
                        // version number is saved.
                        LocalSettings.SkippedLatestVersionNumber = LocalSettings.LatestVersionNumber;
                    }
                }
            }

            // A queued message is shown only once; clearing the fields makes a later appearance
            // take the normal path.
            if (_uid != null && _message != null)
            {
                App.Current.SetMainPageWithMessage(_uid, _message); 
                _uid = null;
                _message = null;
            }
            else
            {
                if (LocalSettings.SessionExpiration is not null && LocalSettings.HasSession)
                {
                    // LastActivityDate is read as ticks and compared with UTC now; for example,
                    // with activity 90 minutes ago and SessionExpiration 60, the diff of 90
                    // exceeds 60 and the session is dropped.
                    var last = new DateTime(LocalSettings.LastActivityDate);
                    var diff = (DateTime.UtcNow - last).TotalMinutes;
                    if (diff > LocalSettings.SessionExpiration)
                    {
                        LocalSettings.SessionId = null;
                        // The client's own copy is cleared too, so later requests go out without
                        // the old session.
                        AllServices.MainService.ClearSessionAsync();
                    }
                }
                App.Current.SetMainPage();
            }
        }

        /// <summary>
        /// Queues a uid and message for the next OnAppearing, which hands them to
        /// SetMainPageWithMessage instead of the plain main page.
        /// </summary>
        public void SetUid(string uid, string message)
        {
            _uid = uid;
            _message = message;
        }

        /// <summary>
        /// One serializer is shared for reading the cached config and for writing the refreshed
        /// one.
        /// </summary>
        static readonly XmlSerializer ser = new XmlSerializer(typeof(DynamicAppConfig));

        /// <summary>
        /// Returns null when the cached config is blank or cannot be deserialized, in which case no
        /// language files are copied.
        /// </summary>
        public async Task<DynamicAppConfig> CopyEmbededResourcesToCache()
        {
            await CopyEmbededResourceToCache("config");

            var content = await AllServices.LocalizationCache.ReadFileContentAsync("config").ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(content))
            {
                return null;
            }

            DynamicAppConfig config;
            try
            {
                // DTD processing is prohibited and no resolver is set, so the config cannot pull
                // in external entities.
                using (var reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    config = (DynamicAppConfig)ser.Deserialize(reader);
                }
            }
            catch
            {
                return null;
            }

            // Each listed language's file, named from its Iso code plus ".xml", is copied in
            // parallel.
            await Task.WhenAll(config.Languages.Select(x => CopyEmbededResourceToCache(x.Iso + ".xml")).ToArray());

            return config;
        }

        public async Task CopyEmbededResourceToCache(string filename)
        {
            // A file already in the cache is kept, so a copy downloaded by SyncTextResources is
            // never replaced by the embedded one.
            if (await AllServices.LocalizationCache.FileExistsAsync(filename).ConfigureAwait(false))
            {
                return;
            }

            var assembly = typeof(AppResources).GetTypeInfo().Assembly;
            var assemblyName = typeof(AppResources).Assembly.GetName().Name;
            // For an assembly named X and filename "fr.xml", the resource looked up is
            // "X.Resx.AppResources.fr.xml".
            using (Stream stream = assembly.GetManifestResourceStream(assemblyName + ".Resx.AppResources." + filename))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string content = await reader.ReadToEndAsync().ConfigureAwait(false);
                    await AllServices.LocalizationCache.CreateFileAsync(filename).ConfigureAwait(false);
                    await AllServices.LocalizationCache.WriteFileContentAsync(filename, content).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs in the background and swallows every exception, so a failed sync leaves the cached
        /// files as they were.
        /// </summary>
        public async void SyncTextResources(DynamicAppConfig current_config)
        {
            try
            {
                var res = await AllServices.MainService.GetAppConfigAsync(CacheStrategy.Default);
                if (!res.HasResult)
                {
                    return;
                }

                var config = res.Result;

                if (current_config != null)
                {

                    foreach (var lang in config.Languages)
                    {
                        var old_lang = current_config.Languages.FirstOrDefault(x => x.Iso == lang.Iso);
                        // A language is downloaded when it is new on the server or its hash
                        // differs from the cached config's.
                        if (old_lang is null || old_lang.Hash != lang.Hash)
                        {
                            var localization = await AllServices.MainService.GetLocalizationAsync(lang.Iso, CacheStrategy.Default);
                            if (localization.HasResult)
                            {
                                await AllServices.LocalizationCache.CreateFileAsync(lang.Iso + ".xml").ConfigureAwait(false);
                                await AllServices.LocalizationCache.WriteFileContentAsync(lang.Iso + ".xml", localization.Result).ConfigureAwait(false);
                            }
                        }
                    }
                }


                // Writing the server config last makes the next launch compare against the new
                // hashes.
                using (Stream stream = await AllServices.LocalizationCache.OpenForWriteAsync("config"))
                {
                    ser.Serialize(stream, config);

                }
            }
            catch
            {
                // do nothing 
            }
        }
    }
}
