/*
 * Drives the whole app through scripted sessions and checks the home tabs, menu, shortcut lists
 * and mind map. Each test creates an AppRun, passes it a brand name and a newline-separated script
 * of user steps, and reads back the transcript it prints. The local After helper cuts that
 * transcript at the echoed "> command" lines, so each assertion sees only what one step produced.
 * Two tests first change the run's store or pass it an extra argument. One test does not run the
 * app: it checks with a weak reference that a discarded ShortcutViewModel can be
 * garbage-collected.
 */
extern alias server;
using System.IO;
using Xunit;

namespace Talreren.Tests
{
    public class MainAndMindMapTests
    {
        /// <summary>
        /// Script fragment that sends an Open intent for client.1, accepts the prompt with Yes and
        /// waits; the tests that use it find ACME's mind map on screen afterwards.
        /// </summary>
        const string OpenAcmeMap = "intent uid=client.1 message=Open\nanswer Yes\nwait 3\n";

        // What the host printed from the given occurrence of a command on (the last one unless told).
        static string After(string output, string command, int occurrence = 0)
        {
            // Splitting on the echoed command gives the text before the first echo at index 0, and
            // the text after the n-th echo at index n; with "tap 1" echoed twice, parts has 3
            // entries.
            var parts = output.Split("> " + command + "\n");
            // If the command was never echoed, the test fails and prints the whole transcript as
            // the message.
            Assert.True(parts.Length > 1, output);
            // Occurrence 0 takes the last echo. A positive occurrence counts echoes from 1, so 1
            // is the first and 2 the second.
            var part = parts[occurrence > 0 ? occurrence : parts.Length - 1];
            // Cutting at the next "\n> " stops at the next echoed command, so only this command's
            // output is returned.
            return part.Split("\n> ")[0];
        }

        [Theory]
        [InlineData("Origin")]
        [InlineData("Nortara")]
        [InlineData("SolneVia")]
        public void ARecordOfAShortcutListJumpsToItsMindMapTabAndHomeComesBackAtItsRoot(string brand)
        {
            using var app = new AppRun();

            // Taps the All clients shortcut, opens a record from its list, then shows the screen.
            // Tab 1 is pressed twice with a list tap between, so the two presses can be told apart
            // by occurrence.
            var output = app.Run(brand, AppRun.SignIn + "tap 4\nwait 2\ntap 4\nwait 3\nshow\ntab 1\nwait 1\ntap 4\nwait 2\ntab 1\nwait 1\n");

            // The asterisk marks the selected tab: Home is current when the tab bar first appears.
            Assert.Contains("tabs: 1 Home* | 2 Mind map | 3 Map | 4 Favorites | 5 Search", output);
            var map = After(output, "show");
            Assert.Contains("2 Mind map*", map);
            Assert.Contains("text: ACME", map);
            Assert.DoesNotContain("No mind map available.", map);
            // The first press of tab 1 lands back on the shortcut list page.
            Assert.Contains("ShortcutListPage]", After(output, "tab 1", 1));
            // A re-tapped tab returns to its root.
            var retapped = After(output, "tab 1", 2);
            // After the second press, the root shortcut page must appear after the last list page
            // in the transcript, which shows the stack was popped rather than added to.
            Assert.True(retapped.LastIndexOf("ShortcutListPage]") > retapped.LastIndexOf("EntityListPage]"), retapped);
        }

        [Theory]
        [InlineData("Origin")]
        [InlineData("SolneVia")]
        public void TheMenuShowsAboutAndSettingsChangesUserAndSignsOut(string brand)
        {
            using var app = new AppRun();

            // Opens About and goes back, opens Settings and cancels, changes user by typing
            // alice123 into entry 5, then signs out from menu item 2.
            var output = app.Run(brand, AppRun.SignIn + "menu\ntap 5\nwait 1\nback\nmenu\ntap 4\nanswer Cancel\nmenu\ntap 3\nwait 1\ntype 5 alice123\ntap 6\nwait 3\nmenu\ntap 2\nwait 1\n");

            Assert.Contains("item: Sign out", output);
            Assert.Contains("[AboutPage] (popup)", After(output, "tap 5"));
            Assert.Contains("action sheet: Settings [English] [Image compression] [Others] [Cancel]", output);
            // The entry shows "alice" even though "alice123" was typed.
            Assert.Contains("3 entry: alice\n", After(output, "tap 3"));
            var signedOut = After(output, "tap 2");
            Assert.Contains("LoginPage]", signedOut);
            // After sign-out the login page no longer carries the previous user's name.
            Assert.DoesNotContain("entry: alice", signedOut);
        }

        [Fact]
        public void HomeGroupsShortcutsWithCountsAndSyncTimeFoldsACategoryAndOpensAShortcutsList()
        {
            using var app = new AppRun();

            // This script never sends "wait 3", so the last "wait 3" in the transcript comes from
            // AppRun.SignIn and marks home as first shown.
            var output = app.Run("Nortara", AppRun.SignIn + "tap 1\ntap 1\ntool 1\nwait 2\ntap 4\nwait 2\n");

            var home = After(output, "wait 3");
            // Exact layout of a category row: fold arrow, category title, record count 6, then the
            // shortcut title.
            Assert.Contains("1   text: ▼\n  2   text: Sales\n  3   text: 6\n  4   text: All clients\n", home);
            Assert.Contains("text: Planning", home);
            Assert.Contains(" / s\n", home);
            // The first "tap 1" folds the Sales category, so its shortcut disappears and the arrow
            // turns to ►.
            var folded = After(output, "tap 1", 1);
            Assert.Contains("text: ►", folded);
            Assert.DoesNotContain("All clients", folded);
            var list = After(output, "tap 4");
            Assert.Contains("== All clients  [MainPage > CustomNavigationPage > EntityListPage]", list);
            Assert.Contains("text: Wayne Trading", list);
        }

        [Fact]
        public async System.Threading.Tasks.Task ADiscardedShortcutIsFreedWithItsTick()
        {
            // The object is created inside a separate method, so this frame holds only the weak
            // reference.
            var shortcut = Discarded();
            await System.Threading.Tasks.Task.Delay(1500);
            // Collect, run finalizers, then collect again, so objects reachable only from
            // finalized ones are reclaimed too.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            Assert.False(shortcut.IsAlive);
        }

        /// <summary>
        /// NoInlining keeps the JIT from folding Discarded into the test, where a local could keep
        /// the view model alive until the assertion.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static System.WeakReference Discarded() => new System.WeakReference(new Talreren.App.Core.ViewModels.ShortcutViewModel(new Talreren.App.Core.Model.Shortcut { Uid = "pf-clients" }, null, null));

        [Fact]
        public void MindMapBubblesOpenTheirRecordListErrorOrPurchaseAndRefreshKeepsTheMap()
        {
            using var app = new AppRun();

            // On ACME's map it refreshes (tool 2), then taps bubbles 20, 17, 15 and 7. It copies
            // an error, goes back after each list, and finally opens a record.
            var output = app.Run("Nortara", AppRun.SignIn + OpenAcmeMap + "tool 2\nwait 3\nshow\ntap 20\nanswer Copy\ntap 17\nwait 2\nback\ntap 15\nwait 3\nback\ntap 7\nwait 3\n");

            var map = After(output, "show");
            Assert.Contains("text: ACME", map);
            Assert.Contains("text: Jane Doe", map);
            // The Invoices group is immediately followed by a lock bubble at index 19.
            Assert.Contains("18 text: Invoices\n 19 text: 🔒", map);
            Assert.Contains("alert: Archive: The archive service is unavailable. [Copy] [Close]", output);
            Assert.Contains("toast: Copied to the clipboard", After(output, "answer Copy"));
            // After would stop at the next echoed step, so a substring from "tap 17" to "tap 15"
            // is used to cover tap 17, its wait and the back.
            Assert.Contains("The payment was not made: the content stays locked.", output.Substring(output.IndexOf("> tap 17"), output.IndexOf("> tap 15") - output.IndexOf("> tap 17")));
            var tasks = output.Substring(output.IndexOf("> tap 15"), output.IndexOf("> tap 7") - output.IndexOf("> tap 15"));
            Assert.Contains("== Tasks  [MainPage > CustomNavigationPage > EntityListPage]", tasks);
            Assert.Contains("text: Call back ACME", tasks);
            // Everything after the last tap, when ACME's record page opens with its Buyer row.
            var record = output.Substring(output.IndexOf("> tap 7"));
            Assert.Contains("EntityPage]", record);
            Assert.Contains("text: Buyer", record);
        }

        [Fact]
        public void TheLoadWarningIsShownAndCopiedAndTheMiniMapPositionCycles()
        {
            using var app = new AppRun();

            // Opens client.4 (Umbrella), whose load reports a warning. It taps the warning button
            // 14, copies the text, then presses the mini-map position tool twice.
            var output = app.Run("Nortara", AppRun.SignIn + "intent uid=client.4 message=Open\nanswer Yes\nwait 3\ntap 14\nanswer Copy\ntool 1\ntool 1\n");

            Assert.Contains("toast: Some linked data of Umbrella could not be loaded.", output);
            Assert.Contains("14 button: !", output);
            Assert.Contains("alert: : Some linked data of Umbrella could not be loaded. [Copy] [Close]", After(output, "tap 14"));
            Assert.Contains("toast: Copied to the clipboard", After(output, "answer Copy"));
            // Left, then Right, then hidden: the choice is kept on the device.
            Assert.Contains("\"RadarPosition\": \"Hidden\"", File.ReadAllText(Path.Combine(app.Device, "settings.json")));
        }

        [Fact]
        public void ADraftIsCountedOnTheMindMapAndReopensItsForm()
        {
            using var app = new AppRun();

            // Opens the record, creates a New contact and saves it as a draft. Back on the map it
            // taps the draft bubble 23, then the draft itself.
            var output = app.Run("Nortara", AppRun.SignIn + OpenAcmeMap + "tap 1\nwait 3\ntool 3\nanswer New contact\nwait 3\ntype 3 Alan Turing\ntool 2\nanswer Save as draft\nwait 2\nback\nwait 3\ntap 23\nwait 2\ntap 1\nwait 3\n");

            // The script has a single "back", so this is the map right after returning: bubble 23
            // counts one draft.
            Assert.Contains("23 button: 1", After(output, "back"));
            Assert.Contains("text: New contact", After(output, "tap 23"));
            var form = After(output, "tap 1");
            Assert.Contains("FormPage]", form);
            Assert.Contains("entry: Alan Turing", form);
        }

        [Fact]
        public void DraggingTheMiniMapScrollsATallMindMap()
        {
            using var app = new AppRun();
            for (var i = 0; i < 10; i++)
            {
                // Each contact with a task, so that the contacts are drawn.
                app.Store.Records.Add(new server::TalrerenServer.Record { Entity = "contact", Id = "9" + i, Parent = "client.6", Values = { ["name"] = "Contact " + i } });
                // Each task's parent is "contact." plus its contact's id, e.g. "contact.90" for Id
                // "90", so each task hangs under its own contact.
                app.Store.Records.Add(new server::TalrerenServer.Record { Entity = "task", Id = "8" + i, Parent = "contact.9" + i, Values = { ["title"] = "Task " + i } });
            }

            var output = app.Run("Nortara", AppRun.SignIn + "intent uid=client.6 message=Open\nanswer Yes\nwait 3\nshow\ndrag 54 60 10 60 70\nwait 1\n");

            // Before the drag the map is scrolled to 0, 1.
            Assert.Contains("scrolled to 0, 1\n", After(output, "show"));
            Assert.Contains("54 touch area", After(output, "show"));
            // The finger near the mini-map's bottom takes the map down.
            Assert.Contains("scrolled to 0, 439\n", After(output, "drag 54 60 10 60 70"));
        }

        [Fact]
        public void TheBlnProductsMindMapOpensTheRootRecordsDocument()
        {
            using var app = new AppRun();

            // The third argument "bln" is passed to Run along with the brand "Test", and changes
            // what bubble 23 offers.
            var output = app.Run("Test", AppRun.SignIn + OpenAcmeMap + "wait 2\ntap 23\nwait 3\n", "bln");

            // Before the tap, bubble 23 is drawn as a PDF download button. Tapping it hands the
            // document to an outside viewer.
            Assert.Contains("23 button: [download_pdf.png]", output.Substring(0, output.IndexOf("> tap 23")));
            Assert.Contains("-> outside the app: a viewer opens", output.Substring(output.IndexOf("> tap 23")));
        }
    }
}
