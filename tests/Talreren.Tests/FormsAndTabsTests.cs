using System;
using System.Linq;
using System.IO;
using Talreren.App.Core.ViewModels;
using Xunit;

namespace Talreren.Tests
{
    /// <summary>
    /// Forms (J44-J47), favourites (J48-J49), search (J50), the map (J52), settings and about (J53-J54)
    /// and the text viewer (J56), run as a user runs them.
    /// </summary>
    public class FormsAndTabsTests
    {
        // From the search to ACME's mind map, then its record page.
        const string ToAcme = AppRun.SignIn + "tab 5\ntype 1 acme\nenter 1\nwait 2\ntap 10\nwait 3\ntap 1\nwait 3\n";
        /// <summary>
        /// Tool 3 opens the creation choices, and the answer picks the contact form.
        /// </summary>
        const string NewContact = "tool 3\nanswer New contact\nwait 3\n";

        [Fact]
        public void AFormChecksItsRequiredCellsSavesToTheServerAndKeepsAPostMadeOfflineUntilTheNetworkIsBack()
        {
            using var app = new AppRun();

            // The first contact is saved offline and sent once the network is back. The second is
            // saved once without its name, which must be refused.
            var output = app.Run("Nortara", ToAcme + "network off\n" + NewContact + "type 3 Grace Hopper\ntype 7 Admiral\ntype 11 grace@acme.example\ntype 15 0611111111\n"
                + "tool 1\nwait 2\nanswer OK\nwait 2\nnetwork on\nwait 5\ntap 1\nwait 3\n" + NewContact + "type 7 Analyst\ntool 1\nwait 1\nanswer OK\n"
                + "type 3 Ada Lovelace\ntype 11 ada@acme.example\ntype 15 0600000000\ntool 1\nwait 3\ntab 5\ntype 1 hopper\nenter 1\nwait 3\n");

            Assert.Contains("alert: Warning: Name is required.", output);
            Assert.Contains("text: Ada Lovelace", output);
            // The offline save shows the save error, and the post waits instead of being lost.
            var postponed = output.IndexOf("alert: Warning: An error occurred while saving.");
            Assert.True(postponed > 0, output);
            // Only the final search, after the network came back, must find the contact saved
            // offline.
            Assert.Contains("text: Grace Hopper", output.Substring(output.LastIndexOf("> enter 1")));
        }

        [Fact]
        public void LeavingAFormSavesADraftThatIsOfferedAgainOrQuitsWithoutSaving()
        {
            using var app = new AppRun();

            var output = app.Run("Nortara", ToAcme + NewContact + "type 3 Alan Turing\ntool 2\nanswer Save as draft\nwait 2\n"
                + NewContact + "answer Use the draft\nwait 3\ntype 7 Mathematician\ntool 2\nanswer Quit without saving\nwait 2\n");

            Assert.Contains("toast: Draft saved", output);
            var offered = output.IndexOf("A draft of this form already exists");
            Assert.True(offered > 0, output);
            Assert.Contains("entry: Alan Turing", output.Substring(offered));
            // Lines starting with == name the page shown, and the last one before quit must be the
            // record page, not the form.
            Assert.EndsWith("EntityPage]", output.Substring(0, output.LastIndexOf("> quit")).Split('\n').Last(l => l.StartsWith("==")).Trim());
        }
        [Fact]
        public void AWaitingPostReopensFromThePendingEditsAsksBeforeItsChangesAreDiscardedAndIsSentOnceChanged()
        {
            using var app = new AppRun();

            var output = app.Run("Nortara", ToAcme + "network off\n" + NewContact + "type 3 Grace Hopper\ntype 7 Admiral\ntype 11 grace@acme.example\ntype 15 0611111111\n"
                + "tool 1\nwait 2\nanswer OK\nwait 2\ntap 23\nwait 2\ntap 1\nwait 3\ntype 7 Rear admiral\ntool 2\nwait 1\nanswer No\nwait 1\ntool 2\nwait 1\nanswer Yes\nwait 2\n"
                + "tap 1\nwait 3\nshow\ntype 7 Commodore\ntool 1\nwait 2\nanswer OK\nwait 2\nnetwork on\nwait 5\n");

            Assert.Contains("alert: Warning: Discard your changes? [Yes] [No]", output);
            // The line after the No answer shows the form still open.
            Assert.Contains("FormPage]", AppRun.After(output, "answer No").Split('\n')[1]);
            // The reopened post shows its last sent value, because the edit that was then
            // discarded is not kept.
            Assert.Contains("entry: Admiral", AppRun.After(output, "show"));
            var sent = Assert.Single(app.Store.Records, r => r.Get("name") == "Grace Hopper");
            Assert.Equal("Commodore", sent.Get("role"));
        }

        [Fact]
        public void ADeletionIsSentOnceConfirmedAndDeletingTheMindMapsRootClearsIt()
        {
            using var app = new AppRun();

            // John Smith from ACME's mind map: validated unset, then set; then ACME, the map's root.
            var output = app.Run("Nortara", AppRun.SignIn + "tab 5\ntype 1 acme\nenter 1\nwait 2\ntap 10\nwait 3\ntap 12\nwait 3\n"
                + "tool 2\nwait 2\ntool 1\nwait 2\ntool 2\nwait 2\ntap 4\ntool 1\nwait 3\nshow\ntap 1\nwait 3\ntool 2\nwait 2\ntap 4\ntool 1\nwait 3\n");

            // This is the output between the first tool 1 and the next wait: the contact page is
            // still shown, since the deletion was not confirmed.
            var unset = output.Substring(output.IndexOf("> tool 1"), output.IndexOf("> wait", output.IndexOf("> tool 1")) - output.IndexOf("> tool 1"));
            Assert.Contains("== Contact  [", unset);
            var map = AppRun.After(output.Substring(0, output.LastIndexOf("> tap 1")), "show");
            Assert.Contains("text: Jane Doe", map);
            Assert.DoesNotContain("John Smith", map);
            Assert.Null(app.Store.Find("contact.12"));
            Assert.Null(app.Store.Find("client.1"));
            Assert.Contains("text: No mind map available.", AppRun.After(output, "tool 1"));
        }

        [Fact]
        public void AnEditFormOpensPrefilledAndItsEditorsChangeTheRecordWhoseImageOpensInTheViewer()
        {
            using var app = new AppRun();
            // A GUID file name keeps concurrent runs from sharing the photo.
            var photo = Path.Combine(Path.GetTempPath(), "talreren-photo-" + Guid.NewGuid().ToString("N") + ".png");
            using (var image = new SkiaSharp.SKBitmap(2000, 1200))
            using (var file = File.Create(photo))
            {
                image.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
            }

            var output = app.Run("Nortara", ToAcme + "tap 42\nwait 2\nback\ntool 1\nwait 3\nshow\ntype 7 Lyon\ntap 35\nphoto " + photo + "\ntap 40\nanswer Choose a photo\nwait 2\n"
                + "tap 30\nwait 1\ntap 7\ntap 9\nwait 1\nshow\ntool 1\nwait 4\ntap 1\nwait 3\n");
            File.Delete(photo);

            Assert.Contains("[ImagePage] (popup)", output);
            var form = output.Substring(output.IndexOf("> show"));
            Assert.Contains("entry: Paris", form);
            Assert.Contains("editor: Historic customer. / Renewal in spring.", form);
            Assert.Contains("check box: on", form);
            Assert.Contains("button: VIP | Partner | Prospect", form.Substring(form.IndexOf("> tap 9")));
            var saved = output.Substring(output.LastIndexOf("> tap 1"));
            Assert.Contains("text: Lyon", saved);
            Assert.Contains("text: vip|partner|prospect", saved);
            // At the default compression, 25% of 4000 pixels on the longest side.
            var sent = SkiaSharp.SKBitmap.Decode(Convert.FromBase64String(app.Store.Find("client.1").Values.Values.First(v => v.StartsWith("/9j/"))));
            // 2000 x 1200 scaled to 1000 on the longest side gives 1000 x 600, keeping the 5:3
            // ratio.
            Assert.Equal((1000, 600), (sent.Width, sent.Height));
        }

        [Fact]
        public void ATasksEditorsTakeADateTimeATimeARatingAClientFoundBySearchAndASignature()
        {
            using var app = new AppRun();

            var output = app.Run("Nortara", ToAcme + "tool 3\nanswer New task\nwait 3\ntap 7\ntype 2 2026-12-20\ntype 3 10:30\ntap 4\n"
                + "tap 15\ntype 2 08:15\ntap 3\ntap 41\nwait 1\nsign\ntap 1\nwait 1\ntap 30\nshow\ntap 19\nwait 1\ntype 2 glob\nwait 1\nshow\n");

            var shown = output.IndexOf("> show", output.IndexOf("> sign"));
            var form = output.Substring(shown, output.IndexOf("> tap 19") - shown);
            Assert.Contains("button: 12/20/2026 10:30", form);
            Assert.Contains("button: 08:15:00", form);
            // Splitting on the star text gives one piece more than there are stars, so 3 stars
            // give 4 pieces.
            Assert.Equal(3, form.Split("text: ★").Length - 1);
            Assert.Contains("image: [StreamImageSource]", form);
            var search = output.Substring(output.LastIndexOf("> show"));
            Assert.Contains("text: Globex", search);
            Assert.DoesNotContain("text: ACME", search);
        }

        [Fact]
        public void FavouritesAreFilteredAndARemovalIsSavedToTheServer()
        {
            using var app = new AppRun();

            var output = app.Run("Nortara", AppRun.SignIn + "tab 4\nwait 3\ntype 1 init\nwait 1\nshow\ntype 1 \ntool 1\nwait 2\ntap 14\ntool 1\nwait 3\ntab 1\ntab 4\nwait 3\nshow\n");

            var filtered = output.Substring(output.IndexOf("> show"));
            Assert.Contains("text: Initech", filtered);
            // Only the part before the filter is cleared is expected to lack the other record.
            Assert.DoesNotContain("text: ACME", filtered.Substring(0, filtered.IndexOf("> type 1")));
            Assert.Contains("FavoritesReorderPage", output);
            var after = output.Substring(output.LastIndexOf("> show"));
            Assert.Contains("text: ACME", after);
            Assert.DoesNotContain("Call back ACME", after);
        }

        [Fact]
        public void FavouritesAndARecordTypesFieldsDraggedIntoANewOrderAreSavedInIt()
        {
            using var app = new AppRun();

            // Initech's row (the third, 92 high) held by its handle and dropped on the first; ACME's dropped on itself.
            var output = app.Run("Nortara", AppRun.SignIn + "tab 4\nwait 3\ntool 1\nwait 3\ndrag 39 10 40 10 -150\ndrag 1 10 10 10 20\ntool 1\nwait 3\ntab 1\ntab 4\nwait 3\nshow\n"
                + "intent uid=client.1 message=Open\nanswer Yes\nwait 3\ntap 1\nwait 3\ntool 6\nwait 3\ndrag 18 10 10 10 -30\ntool 1\nwait 4\nshow\n");

            // The saved order on the server follows the drags, and the record dropped on itself
            // keeps its place.
            Assert.Equal(new[] { "client.3", "client.1", "task.21" }, app.Store.Favorites["alice"]);
            var favourites = output.Substring(output.IndexOf("> show"));
            Assert.True(favourites.IndexOf("text: Initech") < favourites.IndexOf("text: ACME") && favourites.IndexOf("text: ACME") < favourites.IndexOf("Call back ACME"), favourites);
            var page = AppRun.After(output, "show");
            // On the record page, the field dragged up must now come before the other.
            Assert.True(page.IndexOf("text: Status") < page.IndexOf("text: Country"), page);
        }

        [Fact]
        public void SearchFiltersByTypeAndSaysWhenNothingIsFound()
        {
            using var app = new AppRun();

            var output = app.Run("Nortara", AppRun.SignIn + "tab 5\ntype 1 zzzz\nenter 1\nwait 2\ntype 1 acme\nenter 1\nwait 2\ntap 4\nwait 1\n");

            Assert.Contains("text: No results for \"zzzz\"", output);
            var contacts = output.Substring(output.LastIndexOf("> tap 4"));
            Assert.Contains("text: Jane Doe", contacts);
            Assert.DoesNotContain("Call back ACME", contacts);
        }

        [Fact]
        public void TheBlnProductsSearchKeepsToTheChosenCountries()
        {
            using var app = new AppRun();

            var output = app.Run("Test", AppRun.SignIn + "tab 5\nwait 2\ntype 1 trading\nenter 1\nwait 2\ntap 2\nwait 2\ntap 46\ntool 1\nwait 2\ntype 1 trading\nenter 1\nwait 3\n", "bln");

            // Before countries are chosen, the same search finds nothing.
            Assert.Contains("No results for \"trading\"", output.Substring(0, output.IndexOf("> tap 46")));
            var both = output.Substring(output.LastIndexOf("> enter 1"));
            Assert.Contains("button: 🇧🇪,🇫🇷", both);
            Assert.Contains("text: Wayne Trading", both);
        }

        [Fact]
        public void TheMapClustersTheWorldLocatesTheUserSearchesTheAreaFilteredByTypeAndAPinOpensItsRecord()
        {
            using var app = new AppRun();

            var output = app.Run("Nortara", AppRun.SignIn + "tab 3\nwait 3\ntap 2\nwait 2\nback\nlocation 48.8566 2.3522\ntap 8\nwait 2\ntap 12\nwait 3\ntap 6\nwait 2\ntap 2\ntap 2\nwait 3\n");

            // At world zoom the pins gather into one cluster.
            Assert.Contains("cluster: 6 pins", output);
            Assert.Contains("text: Wayne Trading", output.Substring(output.IndexOf("> tap 2")));
            var paris = output.Substring(output.IndexOf("> tap 12"));
            Assert.Contains("map: 2 pins around 48.8566, 2.3522", paris);
            Assert.DoesNotContain("Globex", paris);
            var inactive = output.Substring(output.IndexOf("> tap 6"));
            // The type filter leaves only the inactive record's pin.
            Assert.Contains("map: 1 pins", inactive);
            Assert.Contains("pin: Stark Industries", inactive);
            Assert.Contains("text: Stark Industries", output.Substring(output.LastIndexOf("> tap 2")));
        }

        [Fact]
        public void SettingsKeepTheImageCompressionAndAboutShowsTheVersion()
        {
            using var app = new AppRun();

            var output = app.Run("Origin", AppRun.SignIn + "menu\ntap 4\nwait 1\nanswer Image compression\nwait 1\ntype 3 60\ntool 1\nwait 1\n"
                + "menu\ntap 4\nwait 1\nanswer Image compression\nwait 1\nback\nmenu\ntap 5\nwait 2\nshow\n");

            // Reopening the setting shows the saved 60%, not the default.
            Assert.Contains("text: 60%", output.Substring(output.LastIndexOf("answer Image compression")));
            Assert.Contains("text: Version 1.0.0", output.Substring(output.LastIndexOf("> show")));
        }

        [Fact]
        public void TheTextViewerShowsTheValueSetBeforeItLoads()
        {
            WebPageViewModel.NextValue = "Terms";
            var viewer = new WebPageViewModel();
            viewer.LoadState(new LoadStateEventArgs());
            // Changed after LoadState, so the viewer must keep the value it took when it was built
            // or loaded.
            WebPageViewModel.NextValue = "Later";

            Assert.Equal("Terms", viewer.Value);
        }
    }
}
