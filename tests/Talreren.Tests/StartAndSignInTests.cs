/*
 * Drives the app through scripted runs and checks the text transcript that each run returns. Each
 * test creates an AppRun, which is disposed at the end. It calls Run with a brand, a
 * newline-separated script of commands such as wait, tap, type, answer and menu, and sometimes a
 * third argument. Runs on one AppRun share its Device directory, so a later run sees what an
 * earlier run left there, and tests edit files in it between runs. Assertions look for page
 * markers, alerts and action sheets, often only in the part of the transcript after a marker.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Talreren.Tests
{
    public class StartAndSignInTests
    {
        [Theory]
        [InlineData("Origin", "BurgerMainPage")]
        [InlineData("Nortara", "[MainPage")]
        [InlineData("SolneVia", "AppShell")]
        public void FirstLaunchGoesThroughPermissionAndLoadingToLoginThenTheBrandsLayout(string brand, string layout)
        {
            using var app = new AppRun();

            var output = app.Run(brand, AppRun.SignIn);

            // The three indexes must rise in this order, for example 0, 40 and 90. A missing
            // marker gives -1, which fails the check, and the whole transcript is passed as the
            // failure message.
            var permission = output.IndexOf("[PermissionPage]");
            var loading = output.IndexOf("[LoadingPage]");
            // The marker has no opening bracket, so any page name ending in LoginPage matches.
            var login = output.IndexOf("LoginPage]");
            Assert.True(permission >= 0 && permission < loading && loading < login, output);
            // The brand's layout marker must appear after the login page, not merely somewhere in
            // the output.
            Assert.Contains(layout, output.Substring(login));
            // J6: after the sign-in the device's notification token reached the server.
            Assert.Equal(File.ReadAllText(Path.Combine(app.Device, "firebase-token.txt")), app.Store.NotificationTokens["alice"]);
        }

        [Fact]
        public void KeptSessionOpensTheMainPageUntilItExpires()
        {
            using var app = new AppRun();
            // The first run signs in and ends with sleep; the second run must go from the loading
            // page straight to the main page, without signing in.
            app.Run("Nortara", AppRun.SignIn + "sleep\n");

            Assert.Contains("[MainPage", After(app.Run("Nortara", "wait 2\n"), "[LoadingPage]"));

            // Two hours without activity are more than alice's 30 minutes.
            var settings = Path.Combine(app.Device, "settings.json");
            // Ticks are written as a string because the settings file stores LastActivityDate as
            // digits in quotes, and the regex below only matches that form.
            var old = DateTime.UtcNow.AddHours(-2).Ticks.ToString();
            // The file is edited between runs, so the next run reads an activity date two hours
            // old.
            File.WriteAllText(settings, Regex.Replace(File.ReadAllText(settings), "\"LastActivityDate\": \"\\d+\"", "\"LastActivityDate\": \"" + old + "\""));
            Assert.Contains("LoginPage]", After(app.Run("Nortara", "wait 2\n"), "[LoadingPage]"));
        }

        [Fact]
        public void NewerStoreVersionIsOfferedUntilSkipped()
        {
            using var app = new AppRun();
            Directory.CreateDirectory(app.Device);
            File.WriteAllText(Path.Combine(app.Device, "latest-version.txt"), "2.0.0");
            // This first run's output is not checked; the offer is asserted on the next run, which
            // also answers it.
            app.Run("Nortara", "wait 2\n");

            // Choosing Skip here must stop the sheet from reappearing on the following run.
            Assert.Contains("action sheet: Version 2.0.0 is available. [Update] [Remind me later] [Skip this version]", app.Run("Nortara", "wait 2\nanswer Skip this version\n"));
            Assert.DoesNotContain("action sheet", app.Run("Nortara", "wait 2\n"));
        }

        [Fact]
        public void SignInRefusalsGiveTheAppsMessages()
        {
            using var app = new AppRun();

            // Tapping 6 with an empty email gives the first alert. The wrong password gives the
            // second alert, and tapping 7 opens the sheet that is cancelled.
            var output = app.Run("Origin", "wait\ntap 6\nanswer OK\ntype 3 alice\ntype 5 wrong\ntap 6\nwait 2\nanswer OK\ntap 7\nanswer Cancel\n");

            Assert.Contains("alert: Warning: Email is required. [OK]", output);
            Assert.Contains("alert: Warning: Email / Password [OK]", output);
            Assert.Contains("action sheet:  [Settings] [Cancel]", output);
            // No line of the transcript may start with "! ".
            Assert.DoesNotContain("\n! ", output);
        }

        [Fact]
        public void MoreOffersTheKnownUsersAndLogoShowsAbout()
        {
            using var app = new AppRun();
            app.Run("Origin", AppRun.SignIn + "menu\ntap 3\nwait 2\n");

            // Answering alice in the sheet must fill entry 3 with that name.
            var output = app.Run("Origin", "wait 2\ntap 7\nanswer alice\ntap 1\nwait 1\n");

            Assert.Contains("action sheet:  [alice] [Settings] [Cancel]", output);
            Assert.Contains("3 entry: alice", output);
            Assert.Contains("[AboutPage] (popup)", output);
        }

        [Fact]
        public void SignOutEmptiesTheLoginAndChangeUserKeepsTheName()
        {
            using var app = new AppRun();

            var output = app.Run("Origin", AppRun.SignIn + "menu\ntap 3\nwait 2\ntype 5 alice123\ntap 6\nwait 3\nmenu\ntap 2\nwait 2\n");

            // The window runs from the first tap 3 (change user) to the last tap 2 (sign out). If
            // either is missing, Substring throws and the test fails.
            var changeUser = output.IndexOf("> tap 3");
            var signOut = output.LastIndexOf("> tap 2");
            Assert.Contains("3 entry: alice\n", output.Substring(changeUser, signOut - changeUser));
            Assert.Contains("BurgerMainPage", output.Substring(changeUser, signOut - changeUser));
            // After sign-out, entry 3 is shown empty.
            Assert.Contains("3 entry: \n", output.Substring(signOut));
        }

        [Fact]
        public void RegisteringGivesAnAccountThatSignsIn()
        {
            using var app = new AppRun();

            // The account is registered in fields 2, 4 and 8, then signed in with the same email
            // and password in fields 4 and 6.
            var output = app.Run("Test", "wait\ntap 2\ntype 2 carol@example.com\ntype 4 carol123\ntype 8 Doe\ntap 15\nwait 2\ntype 4 carol@example.com\ntype 6 carol123\ntap 7\nwait 3\n", "registration");

            Assert.Contains("RegisterPage]", output);
            Assert.Contains("[MainPage", After(output, "> tap 7"));
        }

        [Fact]
        public void OAuthSignsInWithTheProvidersTokenAndRefusesAWrongOne()
        {
            using var app = new AppRun();

            // Redirect URLs are typed into entry 1: first with a wrong token, then with the valid
            // one.
            var output = app.Run("Test", "wait 2\ntype 1 talreren://signed-in#access_token=wrong\nwait 2\nanswer OK\ntype 1 talreren://signed-in#access_token=token-alice\nwait 3\n", "oauth");

            Assert.Contains("web: " + app.Address + "authorize?response_type=token", output);
            Assert.Contains("alert: Network error: Invalid login or password. [OK]", output);
            Assert.Contains("[MainPage", After(output, "access_token=token-alice"));
        }

        [Fact]
        public void OtherSignInMethodsRunTheirSignIn()
        {
            using var app = new AppRun();

            var output = app.Run("Test", "wait 2\ntap 6\nanswer Google\nanswer Cancel\ntap 6\nanswer Dalvarex\nwait 3\n", "dalvarex");

            Assert.Contains("action sheet:  [Apple] [Google] [Facebook] [Dalvarex] [Cancel]", output);
            Assert.Contains("alert: : This feature is coming soon. [Cancel]", output);
            // The MSAL sign-in runs, and refuses the placeholder client id that the brand still names.
            Assert.Contains("alert: Warning: Invalid RedirectURI was received (msalYOUR_CLIENT_ID://auth)", output);
        }

        [Fact]
        public void IntentAndBroadcastOfferTheRecordsMindMap()
        {
            using var app = new AppRun();

            // The intent is accepted and the broadcast declined; each answer's effect is checked
            // only after that answer.
            var output = app.Run("Nortara", AppRun.SignIn + "intent uid=client.1 message=Look at ACME\nwait 1\nanswer Yes\nwait 2\ntab 1\nbroadcast uid=client.2 message=And Globex\nwait 1\nanswer No\nwait 1\n");

            Assert.Contains("alert: : Look at ACME [Yes] [No]", output);
            Assert.Contains("2 Mind map*", After(output, "> answer Yes"));
            Assert.Contains("alert: : And Globex [Yes] [No]", output);
            Assert.Contains("1 Home*", After(output, "> answer No"));
        }

        /// <summary>
        /// If the marker is absent, IndexOf returns -1 and Substring throws, so the test fails
        /// instead of searching the whole output.
        /// </summary>
        static string After(string output, string marker) => output.Substring(output.IndexOf(marker));
    }
}
