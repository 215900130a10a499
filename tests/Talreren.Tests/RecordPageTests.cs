/*
 * Checks ACME's record page under three brands by running scripted sessions through AppRun. It
 * covers field taps that leave the app, the favourite switch, documents and templates, links to
 * related lists, the mind map tool, editing and field exclusion. Most tests start from OpenAcme
 * and append further steps, reading results with AppRun.After; one writes a file and inspects the
 * run's device folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Talreren.Tests
{
    /// <summary>
    /// The record page of ACME, opened from the "All clients" shortcut through its mind map, as a user runs it.
    /// </summary>
    public class RecordPageTests
    {
        /// <summary>
        /// Its final step is "tap 1", so AppRun.After(output, "tap 1") gives the record page as
        /// first shown.
        /// </summary>
        const string OpenAcme = AppRun.SignIn + "tap 4\nwait 3\ntap 3\nwait 2\ntap 1\nwait 3\n";

        [Fact]
        public void TheRecordPageShowsItsRowsAndFieldTapsCallMailBrowseAndShowTheImage()
        {
            using var app = new AppRun();

            // Taps the phone, mail and website fields, then the image at 42, each of which leaves
            // the app or opens a popup.
            var output = app.Run("SolneVia", OpenAcme + "tap 30\ntap 28\ntap 26\ntap 42\nwait 1\n");

            var page = AppRun.After(output, "tap 1");
            Assert.Contains("[load_mindmap.png] | 5  [print.png] | 6  [reorder.png]", page);
            foreach (var row in new[] { "switch: on", "text: contract-acme.pdf", "text: 125,000.50", "text: Call back ACME", "text: Contacts" })
            {
                Assert.Contains(row, page);
            }
            Assert.Contains("-> outside the app: android.intent.action.DIAL tel:+33140000001", output);
            Assert.Contains("mailto:contact@acme.example", output);
            Assert.Contains("android.intent.action.VIEW https://acme.example/", output);
            Assert.Contains("[ImagePage] (popup)", AppRun.After(output, "tap 42"));
        }

        [Fact]
        public void TheFavouriteSwitchRemovesTheRecordFromTheFavourites()
        {
            using var app = new AppRun();

            // Turns the favourite switch off, then opens the Favorites tab (tab 4).
            var output = app.Run("Nortara", OpenAcme + "tap 4\nwait 2\ntab 4\nwait 3\n");

            Assert.Contains("switch: off", AppRun.After(output, "tap 4"));
            var favourites = AppRun.After(output, "tab 4");
            Assert.Contains("Initech", favourites);
            Assert.DoesNotContain("text: ACME", favourites);
        }

        [Fact]
        public void TheDocumentOpensAndATemplateGivesTheChosenFormat()
        {
            using var app = new AppRun();

            // Opens the record's document (tap 7), then asks template tool 5 for "Client sheet" in
            // docx.
            var output = app.Run("SolneVia", OpenAcme + "tap 7\nwait 2\ntool 5\nanswer Client sheet\nanswer docx\nwait 3\n");

            Assert.Contains("-> outside the app: a viewer opens", AppRun.After(output, "tap 7"));
            Assert.Contains("-> outside the app: a viewer opens", AppRun.After(output, "answer docx"));
            var files = Directory.GetFiles(app.Device, "*", SearchOption.AllDirectories);
            // A docx file is a ZIP package, so a file starting with "PK" shows the generated
            // document was written to the device.
            Assert.Contains(files, f => File.ReadAllText(f).StartsWith("PK"));
        }

        [Fact]
        public void ALinkOpensTheGroupsListWhoseRecordOpensItsPage()
        {
            using var app = new AppRun();

            // Tap 68 is the link to the group's contacts list, and tap 3 opens its first record.
            var output = app.Run("Origin", OpenAcme + "tap 68\nwait 3\ntap 3\nwait 3\n");

            var list = AppRun.After(output, "tap 68");
            Assert.Contains("EntityListPage]", list);
            Assert.Contains("row: 2 | John Smith | CEO", list);
            Assert.Contains("text: jane.doe@acme.example", AppRun.After(output, "tap 3"));
        }

        [Fact]
        public void TheToolbarOpensTheRecordsMindMap()
        {
            using var app = new AppRun();

            var output = app.Run("SolneVia", AppRun.SignIn + "intent uid=client.1 message=Open\nanswer Yes\nwait 3\ntap 1\nwait 3\ntool 4\nwait 3\n");

            var map = AppRun.After(output, "tool 4");
            Assert.Contains("MindMapPage]", map);
            // Each bubble once, though the map is rebuilt while it is drawn.
            var shown = map.Substring(map.LastIndexOf("=="));
            // Splitting on the text and subtracting one counts its occurrences, which must be
            // exactly one each.
            Assert.Equal(1, shown.Split("text: ACME").Length - 1);
            Assert.Equal(1, shown.Split("text: Jane Doe").Length - 1);
        }

        [Fact]
        public void AnEditionFormChangesTheRecord()
        {
            using var app = new AppRun();

            // Opens the edit form (tool 1), types Lyon into entry 7, then saves with the form's
            // tool 1.
            var output = app.Run("SolneVia", OpenAcme + "tool 1\nwait 3\ntype 7 Lyon\ntool 1\nwait 4\n");

            // The substring starts at the first "tool 1", the one that opened the form.
            Assert.Contains("FormPage]", output.Substring(output.IndexOf("> tool 1")));
            // After takes the last "tool 1", the save, which returns to the page with the new
            // city.
            var map = AppRun.After(output, "tool 1");
            Assert.Contains("text: Lyon", map);
            Assert.DoesNotContain("Paris", map);
        }

        [Fact]
        public void ExcludingAFieldIsSavedAndTheRecordPageReloadsItsLayout()
        {
            using var app = new AppRun();

            // Opens field reordering (tool 6), excludes the field at 17, saves (tool 1), then
            // shows the reloaded page.
            var output = app.Run("SolneVia", OpenAcme + "tool 6\nwait 3\ntap 17\nwait 1\ntool 1\nwait 4\nshow\n");

            Assert.Contains("FieldReorderPage]", AppRun.After(output, "tool 6"));
            var reloaded = AppRun.After(output, "show");
            Assert.Contains("EntityPage]", reloaded);
            Assert.Contains("text: Country", reloaded);
            Assert.DoesNotContain("text: Status", reloaded);
        }
    }
}
