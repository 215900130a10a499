using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Talreren.App.Core.WsModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    /// <summary>
    /// Lists the languages of the app config ("config" in the localization cache); the one chosen
    /// becomes the language of the texts, now and at the next launch.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UiLanguagesPage : ContentPage
    {
        /// <summary>
        /// Kept in the same order as the list items, so the index of a tapped item picks its ISO
        /// code.
        /// </summary>
        string[] isos = new string[0];

        public UiLanguagesPage()
        {
            Visual = VisualMarker.Material;
            InitializeComponent();
            Title = AppResources.Settings;
            cancelToolbarItem.Text = AppResources.Cancel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // With no cached config the list stays empty.
            var content = await AllServices.LocalizationCache.ReadFileContentAsync("config");
            if (string.IsNullOrWhiteSpace(content))
            {
                return;
            }
            try
            {
                // DTDs are refused and nothing is resolved, so the cached XML cannot pull in
                // outside entities.
                using (var reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    // XmlSerializer reports malformed XML as InvalidOperationException, which is
                    // caught below.
                    var config = (DynamicAppConfig)new XmlSerializer(typeof(DynamicAppConfig)).Deserialize(reader);
                    // Blank codes are dropped here, so they neither show in the list nor shift the
                    // indices.
                    isos = config.Languages.Select(x => x.Iso).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                }
            }
            catch (InvalidOperationException)
            {
                // An unreadable config lists nothing.
                return;
            }
            // The current language is ticked.
            languageList.ItemsSource = isos.Select(x => (AppResources.ToTwoLetterIso(x) == AppResources.Iso ? "✓ " : "") + GetName(x)).ToList();
        }

        static string GetName(string iso)
        {
            try
            {
                var name = new CultureInfo(AppResources.ToTwoLetterIso(iso)).NativeName;
                // Some native names start in lower case, as "français", which shows as "Français".
                return char.ToUpper(name[0]) + name.Substring(1);
            }
            catch (CultureNotFoundException)
            {
                return iso;
            }
        }

        async void languageList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var iso = isos[e.ItemIndex];
            // The setting keeps the choice for the next launch; SetIso and Refresh apply it now.
            LocalSettings.LastUiIso = iso;
            AppResources.SetIso(iso);
            AppResources.ResourceManager.Refresh();
            await Navigation.PopModalAsync();
        }

        async void cancelToolbarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
