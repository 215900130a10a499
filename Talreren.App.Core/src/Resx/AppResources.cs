/*
 * Supplies the app's texts by key and language. AppResources keeps the current two-letter code and
 * has one property per text, each passing its own name as the key, so renaming a property changes
 * the text it shows. AppResourceManager holds a table per language: it is filled lazily from the
 * texts embedded in the assembly, and Refresh replaces it with the files in the localization cache
 * when those yield at least one language. Both sources go through the same Load, which reads the
 * config first and then each language file that the config lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.WsModel;

namespace Talreren.App.Core.Resx
{
    /// <summary>
    /// The app's texts. Each language is a file &lt;iso&gt;.xml of &lt;data name="Key"&gt;&lt;value&gt;Text&lt;/value&gt;&lt;/data&gt;
    /// items, listed by the file "config" (a DynamicAppConfig). A text comes from the current language,
    /// else from English, else it is the key itself.
    /// </summary>
    public static class AppResources
    {
        /// <summary>
        /// The fallback language, and also the key of the table that GetString falls back to.
        /// </summary>
        public const string DefaultIso = "en";

        public static string Iso { get; private set; } = DefaultIso;

        public static AppResourceManager ResourceManager { get; } = new AppResourceManager();

        /// <summary>
        /// Selects the language by its two-letter ("fr") or three-letter ("fra") code.
        /// </summary>
        public static void SetIso(string iso)
        {
            // Only blank input gives the default; any other code is kept even if no language file
            // matches it, and GetString then falls back to English.
            Iso = ToTwoLetterIso(iso) ?? DefaultIso;
        }

        /// <summary>
        /// Example: " FRA " is trimmed and lowercased to "fra", whose neutral culture gives "fr";
        /// "xyz" finds no culture and stays "xyz"; "de-CH" is not three letters and becomes
        /// "de-ch".
        /// </summary>
        public static string ToTwoLetterIso(string iso)
        {
            if (string.IsNullOrWhiteSpace(iso))
                return null;

            iso = iso.Trim().ToLowerInvariant();
            if (iso.Length == 3)
            {
                var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(c => c.ThreeLetterISOLanguageName == iso);
                if (culture != null)
                    return culture.TwoLetterISOLanguageName;
            }

            return iso;
        }

        /// <summary>
        /// Reads Iso at each call, so every property follows SetIso at once.
        /// </summary>
        public static string GetString(string key) => ResourceManager.GetString(key, Iso);

        /// <summary>
        /// Each property's name is its key; a key missing from every table shows the property name
        /// itself.
        /// </summary>
        public static string AboutButtonLabel => GetString(nameof(AboutButtonLabel));
        public static string AllResults => GetString(nameof(AllResults));
        public static string AndMoreElements => GetString(nameof(AndMoreElements));
        public static string Cancel => GetString(nameof(Cancel));
        public static string ChangeUser => GetString(nameof(ChangeUser));
        public static string ChoosePhoto => GetString(nameof(ChoosePhoto));
        public static string Clear => GetString(nameof(Clear));
        public static string Close => GetString(nameof(Close));
        public static string ConfirmDiscard => GetString(nameof(ConfirmDiscard));
        public static string CopiedToClipboard => GetString(nameof(CopiedToClipboard));
        public static string Copy => GetString(nameof(Copy));
        public static string CopyrightText => GetString(nameof(CopyrightText));
        public static string DayAbbreviation => GetString(nameof(DayAbbreviation));
        public static string DeleteExistingDraft => GetString(nameof(DeleteExistingDraft));
        public static string DisabledNode => GetString(nameof(DisabledNode));
        public static string Done => GetString(nameof(Done));
        public static string DraftAlreadyExist => GetString(nameof(DraftAlreadyExist));
        public static string DraftSaved => GetString(nameof(DraftSaved));
        public static string ErrorWhileSaving => GetString(nameof(ErrorWhileSaving));
        public static string Error_network_no_internet_message => GetString(nameof(Error_network_no_internet_message));
        public static string Error_network_title => GetString(nameof(Error_network_title));
        public static string Eula => GetString(nameof(Eula));
        public static string EulaUri => GetString(nameof(EulaUri));
        public static string FavoritesButtonText => GetString(nameof(FavoritesButtonText));
        public static string FeatureComingSoon => GetString(nameof(FeatureComingSoon));
        public static string FieldMaximum => GetString(nameof(FieldMaximum));
        public static string FieldMaximumChoices => GetString(nameof(FieldMaximumChoices));
        public static string FieldMaximumLength => GetString(nameof(FieldMaximumLength));
        public static string FieldMinimum => GetString(nameof(FieldMinimum));
        public static string FieldMinimumChoices => GetString(nameof(FieldMinimumChoices));
        public static string FieldMinimumLength => GetString(nameof(FieldMinimumLength));
        public static string FieldNotANumber => GetString(nameof(FieldNotANumber));
        public static string FieldRequired => GetString(nameof(FieldRequired));
        public static string Fields => GetString(nameof(Fields));
        public static string FindButtonLabel => GetString(nameof(FindButtonLabel));
        public static string Forms => GetString(nameof(Forms));
        public static string Geolocation => GetString(nameof(Geolocation));
        public static string GeolocationButtonText => GetString(nameof(GeolocationButtonText));
        public static string HomeBarButtonText => GetString(nameof(HomeBarButtonText));
        public static string HourAbbreviation => GetString(nameof(HourAbbreviation));
        public static string Labels => GetString(nameof(Labels));
        public static string Loading_metadata => GetString(nameof(Loading_metadata));
        public static string LoginTextBlockText => GetString(nameof(LoginTextBlockText));
        public static string MainHomeEmptyContent => GetString(nameof(MainHomeEmptyContent));
        public static string MindMapButtonText => GetString(nameof(MindMapButtonText));
        public static string MindmapUpdated => GetString(nameof(MindmapUpdated));
        public static string MinuteAbbreviation => GetString(nameof(MinuteAbbreviation));
        public static string MonthAbbreviation => GetString(nameof(MonthAbbreviation));
        public static string NbItems => GetString(nameof(NbItems));
        public static string No => GetString(nameof(No));
        public static string NoMindMapTextBlockText => GetString(nameof(NoMindMapTextBlockText));
        public static string NoResultsFor => GetString(nameof(NoResultsFor));
        public static string NoStoragePermission => GetString(nameof(NoStoragePermission));
        public static string NotACustomerYet => GetString(nameof(NotACustomerYet));
        public static string Ok => GetString(nameof(Ok));
        public static string Others => GetString(nameof(Others));
        public static string OutputFormat => GetString(nameof(OutputFormat));
        public static string Password => GetString(nameof(Password));
        public static string PrivacyPolicy => GetString(nameof(PrivacyPolicy));
        public static string PrivacyPolicyUri => GetString(nameof(PrivacyPolicyUri));
        public static string PromptUserForDraft => GetString(nameof(PromptUserForDraft));
        public static string QuitWithoutSavingDraft => GetString(nameof(QuitWithoutSavingDraft));
        public static string RemindMeLater => GetString(nameof(RemindMeLater));
        public static string SaveAsDraft => GetString(nameof(SaveAsDraft));
        public static string SearchInThisList => GetString(nameof(SearchInThisList));
        public static string SecondAbbreviation => GetString(nameof(SecondAbbreviation));
        public static string SelectAtLeastOneCountry => GetString(nameof(SelectAtLeastOneCountry));
        public static string SelectCompression => GetString(nameof(SelectCompression));
        public static string Settings => GetString(nameof(Settings));
        public static string SignInWithAnotherMethod => GetString(nameof(SignInWithAnotherMethod));
        public static string SignoutButtonLabel => GetString(nameof(SignoutButtonLabel));
        public static string SkipThisVersion => GetString(nameof(SkipThisVersion));
        public static string TakePhoto => GetString(nameof(TakePhoto));
        public static string Templates => GetString(nameof(Templates));
        public static string ThereIsAnUpdate => GetString(nameof(ThereIsAnUpdate));
        public static string TypeYourSearchHere => GetString(nameof(TypeYourSearchHere));
        public static string Update => GetString(nameof(Update));
        public static string UseExistingDraft => GetString(nameof(UseExistingDraft));
        public static string VersionText => GetString(nameof(VersionText));
        public static string Warning => GetString(nameof(Warning));
        public static string Yes => GetString(nameof(Yes));
    }

    public class AppResourceManager
    {
        public const string EmbeddedPrefix = "Talreren.App.Core.Resx.AppResources.";
        /// <summary>
        /// Keyed by two-letter code, then by text key; null until the first GetString or a Refresh
        /// that finds at least one language.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> tables;

        /// <summary>
        /// Reads the language files from AllServices.LocalizationCache. It blocks until they are read,
        /// since its caller does not await it.
        /// </summary>
        public void Refresh()
        {
            var cache = AllServices.LocalizationCache;
            // Task.Run starts the async read on the thread pool, so blocking on it does not wait
            // on the calling thread's synchronization context, which could otherwise deadlock.
            var loaded = Load(name => Task.Run(() => cache.ReadFileContentAsync(name)).GetAwaiter().GetResult());
            // If the cache yields no language, because config is missing or unreadable, the tables
            // loaded earlier stay in use.
            if (loaded.Count > 0)
                tables = loaded;
        }

        public string GetString(string key, string iso)
        {
            // Until the first Refresh, the texts shipped in this assembly are used.
            var all = tables ??= Load(ReadEmbedded);
            string text = null;
            // Example: key "Ok" with Iso "de" is looked up in the "de" table, then in "en", and if
            // both lack it, "Ok" is returned.
            if (all.TryGetValue(iso, out var table))
                table.TryGetValue(key, out text);
            // An empty text counts as found, since Load stores a missing value as "", so an empty
            // value stops the fallback to English.
            if (text == null && all.TryGetValue(AppResources.DefaultIso, out table))
                table.TryGetValue(key, out text);
            return text ?? key;
        }

        /// <summary>
        /// Returns null when no resource has this name, which Load treats as no content.
        /// </summary>
        private static string ReadEmbedded(string name)
        {
            using var stream = typeof(AppResources).Assembly.GetManifestResourceStream(EmbeddedPrefix + name);
            if (stream == null)
                return null;

            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// The reader is passed in, so embedded resources and the cache go through the same
        /// parsing; it is called with "config" and then "&lt;iso&gt;.xml" for each listed language.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> Load(Func<string, string> read)
        {
            var result = new Dictionary<string, Dictionary<string, string>>();
            var content = read("config");
            if (string.IsNullOrWhiteSpace(content))
                return result;

            DynamicAppConfig config;
            try
            {
                // DTDs are prohibited and no resolver is set, so a config with a DOCTYPE fails to
                // read and no outside resource is fetched.
                using var reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                config = (DynamicAppConfig)new XmlSerializer(typeof(DynamicAppConfig)).Deserialize(reader);
            }
            catch
            {
                // A config that fails to parse yields no languages at all.
                return result;
            }

            // Languages with a blank Iso are skipped.
            foreach (var language in config.Languages.Where(x => !string.IsNullOrWhiteSpace(x.Iso)))
            {
                try
                {
                    // The file is read by the Iso as written in the config, but stored below under
                    // its two-letter form, so "fra.xml" fills the "fr" table.
                    var text = read(language.Iso + ".xml");
                    if (string.IsNullOrWhiteSpace(text))
                        continue;

                    // Items without a name attribute are ignored; when a name repeats, the last
                    // item wins, e.g. "OK" then "Okay" gives "Okay"; a missing value element gives
                    // "". Two configured codes that map to the same two-letter code leave the
                    // later file's table.
                    result[AppResources.ToTwoLetterIso(language.Iso)] = XDocument.Parse(text).Root.Elements("data")
                        .Where(x => x.Attribute("name") != null)
                        .GroupBy(x => x.Attribute("name").Value)
                        .ToDictionary(g => g.Key, g => (string)g.Last().Element("value") ?? string.Empty);
                }
                catch
                {
                    // A damaged language file is skipped; its texts fall back to English.
                }
            }

            return result;
        }
    }
}
