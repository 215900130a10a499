using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using System.Threading;
using Talreren.App.Core.Caching;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.WsModel;
using Xamarin.Essentials;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Xunit;

namespace Talreren.Tests
{
    [Collection("Device")]
    public class CoreRulesTests
    {
        [Fact]
        public void NavigationArgumentsSurviveTheShellRoundTrip()
        {
            var sent = new LoadStateEventArgs(new { rootUid = "client.1", nIdx = 3, refresh = true, uids = new[] { "a", "b" } });

            // Through JSON and back, the values come back as JSON data, yet the getters must still
            // give typed values.
            var args = JsonConvert.DeserializeObject<LoadStateEventArgs>(JsonConvert.SerializeObject(sent));

            Assert.Equal("client.1", args.GetValueOrDefault<string>("rootUid"));
            Assert.Equal(3, args.GetValueAsNullable<int>("nIdx"));
            Assert.True(args.GetValueAsNullable<bool>("refresh"));
            Assert.Equal(new[] { "a", "b" }, args.GetValueOrDefault<string[]>("uids"));
            // A key that is absent gives null, and so does any key on arguments built with
            // nothing.
            Assert.Null(args.GetValueAsNullable<int>("gnIdx"));
            Assert.Null(new LoadStateEventArgs().GetValueOrDefault<string>("uid"));
        }

        [Fact]
        public async Task LanguageSwitchReadsTheCachedLanguageFiles()
        {
            // Points the device folder at this run's temp folder before the cache opens its files.
            TestDevice.Init();
            await AllServices.LocalizationCache.InitAsync();
            AppResources.SetIso("fra");
            Assert.Equal("Oui", AppResources.Yes);

            // The config lists both languages, so the language files written next are read by
            // Refresh.
            await AllServices.LocalizationCache.WriteFileContentAsync("config", "<DynamicAppConfig><Languages><Language><Iso>en</Iso><Hash>1</Hash></Language><Language><Iso>fr</Iso><Hash>2</Hash></Language></Languages></DynamicAppConfig>");
            await AllServices.LocalizationCache.WriteFileContentAsync("fr.xml", "<root><data name=\"Yes\"><value>Oui !</value></data></root>");
            await AllServices.LocalizationCache.WriteFileContentAsync("en.xml", "<root><data name=\"No\"><value>No</value></data></root>");
            AppResources.ResourceManager.Refresh();

            // The cached French file wins over the built-in text.
            Assert.Equal("Oui !", AppResources.Yes);
            // The French file has no entry for No, so the value is expected from the English file.
            Assert.Equal("No", AppResources.No);
            Assert.Contains("Oui !", System.Text.Encoding.UTF8.GetString(await AllServices.LocalizationCache.ReadFileContentAsBytesAsync("fr.xml")));
            AppResources.SetIso("en");
            Assert.Equal("No", AppResources.No);
        }

        [Fact]
        public async Task AnswersAreCachedRevalidatedAndPostsWaitForTheNetwork()
        {
            using var app = new AppRun();
            var service = await TestDevice.SignInAsync(app.Address);

            // First read from the server, then the same answer revalidated by hash, then Default
            // serves the copy on disk.
            Assert.Equal(SourceResult.Server, (await service.GetStructureAsync(CacheStrategy.ForceRefreshOnline, CancellationToken.None)).Source);
            var revalidated = await service.GetStructureAsync(CacheStrategy.ForceRefreshOnline, CancellationToken.None);
            Assert.Equal(SourceResult.ServerSameHash, revalidated.Source);
            Assert.NotNull(revalidated.Result.GetMetaEntityById("client"));
            Assert.Equal(SourceResult.Disk, (await service.GetStructureAsync(CacheStrategy.Default, CancellationToken.None)).Source);

            // Offline, the save is postponed and kept as one queued item, not as a draft.
            Connectivity.NetworkAccess = NetworkAccess.None;
            var edit = new SaveFormRequest { Content = new SaveFormContentRequest { MetaEntityId = "client", FormName = "edit", Uid = "client.1", Cells = new[] { new SaveFormCellContentRequest { Id = "city", Type = "TEXTBOX", Choices = new[] { "Lille" } } } } };
            Assert.True((await service.SaveFormAsync(edit, new SaveFormRequestAppContext())).IsPostponed);
            Assert.Single(await CacheDataService.GetNotDraftItems());

            Connectivity.NetworkAccess = NetworkAccess.Internet;
            // Back online the queue must drain; polls for at most 50 x 100 ms = 5 s.
            for (var i = 0; i < 50 && (await CacheDataService.GetNotDraftItems()).Any(); i++)
            {
                await Task.Delay(100);
            }
            Assert.Empty(await CacheDataService.GetNotDraftItems());
            Assert.Equal("Lille", app.Store.Find("client.1").Get("city"));
        }

        [Fact]
        public void QueryNamesKeepTheirUnderscoresAndOneRowSeenLeavesTheOthersNew()
        {
            // The underscore in entity_id stays in the query name, and the bool is written in
            // lower case.
            Assert.Equal("http://h/Form?entity_id=client&offline=true", UriUtils.BuildUrl("http://h/", "Form", new { entity_id = "client", offline = true }).OriginalString);

            // Two rows, one of them seen, leaves one new row.
            var info = new CacheDataInfo { Items = { new CacheDataRowInfo { Uid = "a" }, new CacheDataRowInfo { Uid = "b" } } };
            info.SyncRow("a");
            Assert.Equal(1, info.NewRowsCount);
        }

        [Fact]
        public async Task ColourPickerCommandOpensThePickerWhoseIconIsSavedToTheServer()
        {
            using var app = new AppRun();
            await TestDevice.SignInAsync(app.Address);
            var page = new Talreren.App.Forms.Common.BaseContentPage();
            // The page needs a navigation root, so that the command can push the picker, which is
            // then the last page on the stack.
            var root = new Xamarin.Forms.NavigationPage(page);
            var record = new EntityPageViewModel { Page = page };
            record.LoadState(new LoadStateEventArgs(new { rootUid = "client.1", nIdx = 0 }));
            await record.OnShow();

            record.ShowColorPickerCommand.Execute(null);
            var picker = (Talreren.App.Forms.ColorPickerPage)root.Navigation.NavigationStack.Last();
            await picker.ViewModel.OnShow();
            picker.ViewModel.Icon = "picto_fac.png";
            ((ColorPickerPageViewModel)picker.ViewModel).ValidateCommand.Execute(null);
            // Saving pops the picker, and the test waits up to 5 s for only the root to remain.
            for (var i = 0; i < 50 && root.Navigation.NavigationStack.Count > 1; i++)
            {
                await Task.Delay(100);
            }

            // ACME's split gets the icon.
            Assert.Contains(app.Store.Layouts["alice"]["client"].Descendants(), x => (string)x.Attribute("icon") == "picto_fac");
            Assert.Single(root.Navigation.NavigationStack);
        }

        [Fact]
        public async Task AClosedRecordPageNoLongerReloadsOnALayoutChange()
        {
            using var app = new AppRun();
            await TestDevice.SignInAsync(app.Address);
            var root = new Xamarin.Forms.NavigationPage(new Talreren.App.Forms.Common.BaseContentPage());
            var page = new Talreren.App.Forms.Common.BaseContentPage();
            await root.PushAsync(page);
            var record = new EntityPageViewModel { Page = page };
            record.LoadState(new LoadStateEventArgs(new { rootUid = "client.1", nIdx = 0 }));
            await record.OnShow();
            var shown = record.Entity;

            // The page leaves the stack before the layout changes, and 1 s gives a reload time to
            // happen.
            await root.PopAsync();
            AllServices.MainService.OnLayoutChanged();
            await Task.Delay(1000);

            // The same entity object means no reload took place.
            Assert.Same(shown, record.Entity);
        }

        [Fact]
        public async Task AFieldDroppedBackInPlaceKeepsAnEarlierMoveToSave()
        {
            using var app = new AppRun();
            await TestDevice.SignInAsync(app.Address);
            var reorder = new FieldReorderPageViewModel { Page = new Talreren.App.Forms.Common.BaseContentPage() };
            reorder.LoadState(new LoadStateEventArgs(new { rootUid = "client.1", nIdx = 0 }));
            await reorder.OnShow();

            // Status moved to the top of the labels, then Country dragged and dropped where it was.
            var status = reorder.FieldsAndHeaders[5];
            reorder.FieldsAndHeaders.RemoveAt(5);
            reorder.FieldsAndHeaders.Insert(1, status);
            // After the first move, index 5 holds Country, and taking it out and putting it back
            // at 5 changes nothing, so the earlier move must still count.
            var country = reorder.FieldsAndHeaders[5];
            reorder.FieldsAndHeaders.RemoveAt(5);
            reorder.FieldsAndHeaders.Insert(5, country);

            Assert.True(reorder.Modified);
        }

        [Fact]
        public async Task FavouritesStopAtTheStructuresMaximumUntilOneIsRemoved()
        {
            using var app = new AppRun();
            var service = await TestDevice.SignInAsync(app.Address);
            // Structure and favourites are loaded first, so the maximum and the current count are
            // known.
            await service.GetStructureAsync(true);
            await service.GetFavoriteIDListAsync(true);

            // Alice has 3 of the 8 allowed.
            foreach (var uid in new[] { "client.2", "client.4", "client.5", "client.6", "contact.11" })
            {
                Assert.True((await service.AddToFavorites(uid)).IsSuccess);
            }
            // 3 + 5 = 8 favourites, so a ninth is refused.
            Assert.False((await service.AddToFavorites("contact.12")).IsSuccess);
            // A removal offline fails, and leaves the favourite.
            Connectivity.NetworkAccess = NetworkAccess.None;
            Assert.False((await service.RemoveFromFavorites("client.2")).IsSuccess);
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Assert.True(service.IsFavorite("client.2"));
            Assert.True((await service.RemoveFromFavorites("client.2")).IsSuccess);
            Assert.True((await service.AddToFavorites("contact.12")).IsSuccess);
            // One removed and one added keeps the count at the maximum of 8.
            Assert.Equal(8, app.Store.Favorites["alice"].Count);
        }

        [Fact]
        public async Task ListedRecordsSyncOrangeThenGreenOrRedWhenTheirMindMapFails()
        {
            using var app = new AppRun();
            var service = await TestDevice.SignInAsync(app.Address);
            var colours = new System.Collections.Generic.List<(string, Xamarin.Forms.Color)>();
            EventHandler<Talreren.App.Core.Services.SyncCompletedEventArgs> seen = (s, e) => colours.Add((e.Uid, e.ProgressColor));
            service.DataChanged += seen;

            await service.SyncMindmapsAsync(new[] { "client.1", "client.99" });

            service.DataChanged -= seen;
            // Each uid reports orange when it starts, then green or red, one uid after the other.
            Assert.Equal(new[] { ("client.1", Xamarin.Forms.Color.Orange), ("client.1", Xamarin.Forms.Color.Green), ("client.99", Xamarin.Forms.Color.Orange), ("client.99", Xamarin.Forms.Color.Red) }, colours);
        }
    }

    /// <summary>
    /// The tests share static services, network state and the device folder, so they must not run
    /// in parallel.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }

    /// <summary>
    /// One device folder for the test run, as the console host gives one per brand.
    /// </summary>
    public static class TestDevice
    {
        /// <summary>
        /// A new GUID per run keeps the device files of separate runs apart.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "talreren-tests-" + Guid.NewGuid().ToString("N"));

        public static void Init()
        {
            Environment.SetEnvironmentVariable("TALREREN_DEVICE_DIR", Folder);
        }

        /// <summary>
        /// The platform and services start once per process. Later sign-ins reuse them.
        /// </summary>
        static bool platform;

        /// <summary>
        /// The platform as MainActivity starts it (Forms.Init on the main looper, which registers
        /// the shared library's services), then the app's service signed in to the given server.
        /// </summary>
        public static async Task<Talreren.App.Core.Services.MainService> SignInAsync(string address)
        {
            Init();
            LocalSettings.WsServiceUriBase = address;
            if (!platform)
            {
                platform = true;
                // Naming a type loads its assembly, so the scan of loaded assemblies in Forms.Init
                // finds their Dependency attributes.
                GC.KeepAlive(typeof(Talreren.App.Forms.Droid.PlatformSpecific.StringProtection));
                GC.KeepAlive(typeof(Talreren.TestHead.AppConfig));
                GC.KeepAlive(typeof(Talreren.App.Forms.NavService));
                // PrepareMainLooper makes this new thread the main looper's thread, and Forms.Init
                // throws on any other. Join waits until registration ends before the services
                // start.
                var main = new Thread(() =>
                {
                    Android.OS.Looper.PrepareMainLooper();
                    Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
                });
                main.Start();
                main.Join();
                await AllServices.NetCache.InitAsync();
                await AllServices.MainService.InitAsync();
            }
            // Each test signs in again, against its own server address.
            Assert.True((await AllServices.MainService.LoginAsync("alice", "alice123", null, null)).IsSuccess);
            return AllServices.MainService;
        }
    }
}
