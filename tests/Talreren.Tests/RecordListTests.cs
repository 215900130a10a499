/*
 * Checks the record lists reached from the home shortcuts under the SolneVia, Nortara and Origin
 * brands. Each test runs a scripted session through AppRun. Some first edit the store's structure
 * XML or records, and the shared AppRun.After helper cuts out one step's output for the
 * assertions. The tests follow a list through filtering, view switching, opening a record and
 * refreshing. They also cover reloading after a layout is saved elsewhere, and the new-record
 * badge and marker after sync.
 */
using System.Xml.Linq;
using Xunit;

namespace Talreren.Tests
{
    /// <summary>
    /// Record lists reached from the home shortcuts: list, grid, chart and calendar, as a user runs them.
    /// </summary>
    public class RecordListTests
    {
        [Fact]
        public void AShortcutListsItsRecordsAndTheFilterIgnoresAccents()
        {
            using var app = new AppRun();
            // A shortcut id with characters that a query string reserves reaches the list whole.
            app.Store.Structure.Element("Portfolio").Element("PEntity").SetAttributeValue("uid", "pf-clients&co#1");

            // Opens the All clients shortcut and types "geneve" into entry 1, the list's search
            // box.
            var output = app.Run("SolneVia", AppRun.SignIn + "tap 4\nwait 3\ntype 1 geneve\nwait 1\n");

            // Under SolneVia the list sits directly under AppShell; under Nortara the same list
            // appears below MainPage > CustomNavigationPage.
            Assert.Contains("== All clients  [AppShell > EntityListPage]", output);
            Assert.Contains("text: Stark Industries", AppRun.After(output, "tap 4"));
            var filtered = AppRun.After(output, "type 1 geneve");
            Assert.Contains("text: Umbrella", filtered);
            Assert.DoesNotContain("ACME", filtered);
        }

        [Fact]
        public void TheDefaultViewOfContactsIsTheGridAndTheListButtonSwitchesToTheList()
        {
            using var app = new AppRun();

            // Tap 10 opens the contacts shortcut, and tap 8 is the list-view button on its grid.
            var output = app.Run("Nortara", AppRun.SignIn + "tap 10\nwait 3\ntap 8\nwait 1\n");

            Assert.Contains("grid: # | Name | Role | E-mail | Mobile | Client", AppRun.After(output, "tap 10"));
            var list = AppRun.After(output, "tap 8");
            Assert.DoesNotContain("grid:", list);
            Assert.Contains("text: Marie Curie", list);
        }

        [Fact]
        public void AGridRowOpensItsRecord()
        {
            using var app = new AppRun();

            var output = app.Run("SolneVia", AppRun.SignIn + "tap 10\nwait 3\ntap 5\nwait 2\n");

            // Grid row cells follow the header order; the empty cell is Marie Curie's missing
            // e-mail.
            Assert.Contains("row: 3 | Marie Curie | Research |  | +33600000013 | Globex", output);
            Assert.Contains("MindMapPage]", AppRun.After(output, "tap 5"));
        }

        [Fact]
        public void TheChartShowsAPointsTooltipWhoseButtonOpensItsRecord()
        {
            using var app = new AppRun();

            // Tap 20 opens a chart shortcut, tap 6 selects a point, and tap 9 is the button in
            // that point's tooltip.
            var output = app.Run("Origin", AppRun.SignIn + "tap 20\nwait 3\ntap 6\ntap 9\nwait 2\n");

            Assert.Contains("point: Globex = 4300", AppRun.After(output, "tap 20"));
            Assert.Contains("button: Globex", AppRun.After(output, "tap 6"));
            Assert.Contains("MindMapPage]", AppRun.After(output, "tap 9"));
        }

        [Fact]
        public void TheCalendarFiltersByResourceAndAnAppointmentOpensItsRecord()
        {
            using var app = new AppRun();

            // Tap 15 opens the calendar, tap 10 picks a resource, and tap 11 opens an appointment.
            var output = app.Run("SolneVia", AppRun.SignIn + "tap 15\nwait 3\ntap 10\nwait 1\ntap 11\nwait 2\n");

            Assert.Contains("text: Send the renewal offer", AppRun.After(output, "tap 15"));
            var alice = AppRun.After(output, "tap 10");
            Assert.DoesNotContain("Send the renewal offer", alice.Substring(0, alice.IndexOf("> tap 11")));
            Assert.Contains("MindMapPage]", AppRun.After(output, "tap 11"));
        }

        [Fact]
        public void ATaskWithoutAnOwnerIsListedWithTheOwnersOnes()
        {
            using var app = new AppRun();
            // Dropping the owner from task.22 leaves a task with no owner value at all, not an
            // empty one.
            app.Store.Find("task.22").Values.Remove("owner");

            var output = app.Run("SolneVia", AppRun.SignIn + "tap 15\nwait 3\n");

            Assert.Contains("text: Send the renewal offer", AppRun.After(output, "tap 15"));
        }

        [Fact]
        public void AGroupsTaskListReloadsWhenTheLayoutOfOneOfItsTasksIsSaved()
        {
            using var app = new AppRun();

            // ACME's tasks from its mind map, as a list; the second task's reminder excluded.
            var output = app.Run("SolneVia", AppRun.SignIn + "tap 4\nwait 3\ntap 3\nwait 2\ntap 15\nwait 3\ntap 16\nwait 1\ntap 13\nwait 3\ntool 5\nwait 3\ntap 17\nwait 1\ntool 1\nwait 4\nback\nwait 2\n");

            Assert.DoesNotContain("\n! ", output);
            Assert.Contains("text: Send the renewal offer", AppRun.After(output, "back"));
        }

        [Fact]
        public void RefreshingAShortcutListReloadsItUnfiltered()
        {
            using var app = new AppRun();

            // Filters the list, then presses the refresh button (tool 1).
            var output = app.Run("Nortara", AppRun.SignIn + "tap 4\nwait 3\ntype 1 geneve\nwait 1\ntool 1\nwait 3\n");

            Assert.Contains("toolbar: 1  [refresh.png]", AppRun.After(output, "tap 4"));
            var refreshed = AppRun.After(output, "tool 1");
            // The search entry is empty again after refresh, and ACME, hidden by the filter, is
            // listed again.
            Assert.Contains("search \"Search in this list\": \n", refreshed);
            Assert.Contains("text: ACME", refreshed);
        }

        [Fact]
        public void ARecordNewSinceTheLastSyncIsBadgedOnHomeAndMarkedInItsListWhichReadsIt()
        {
            using var app = new AppRun();

            // Visits the contacts list once, creates Ada Lovelace under ACME with name, role,
            // e-mail and phone, goes home and refreshes, then opens the contacts list again and
            // comes back.
            var output = app.Run("Nortara", AppRun.SignIn + "tap 10\nwait 3\nback\nintent uid=client.1 message=Open\nanswer Yes\nwait 3\ntap 1\nwait 3\n"
                + "tool 3\nanswer New contact\nwait 3\ntype 3 Ada Lovelace\ntype 7 Analyst\ntype 11 ada@acme.example\ntype 15 0600000000\ntool 1\nwait 3\n"
                + "tab 1\nwait 1\ntool 1\nwait 4\ntap 10\nwait 3\nback\nwait 2\n");

            // The last "tool 1" is the home refresh: the Contacts shortcut shows 5 records and a
            // badge of 1 new one.
            Assert.Contains(" 10   text: 5\n 11   text: 1\n 12   text: Contacts", AppRun.After(output, "tool 1"));
            // The new record's row carries "N" after its number.
            Assert.Contains("row: 5 N | Ada Lovelace", AppRun.After(output, "tap 10"));
            // After the list has been opened and left, the badge row is gone and the count moves
            // up one place.
            Assert.Contains("  9   text: 5\n 10   text: Contacts", AppRun.After(output, "back"));
        }
    }
}
