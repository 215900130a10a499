using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Talreren.App.Core.PlatformSpecific;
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

            var args = JsonConvert.DeserializeObject<LoadStateEventArgs>(JsonConvert.SerializeObject(sent));

            Assert.Equal("client.1", args.GetValueOrDefault<string>("rootUid"));
            Assert.Equal(3, args.GetValueAsNullable<int>("nIdx"));
            Assert.True(args.GetValueAsNullable<bool>("refresh"));
            Assert.Equal(new[] { "a", "b" }, args.GetValueOrDefault<string[]>("uids"));
            Assert.Null(args.GetValueAsNullable<int>("gnIdx"));
            Assert.Null(new LoadStateEventArgs().GetValueOrDefault<string>("uid"));
        }

        [Fact]
        public async Task LanguageSwitchReadsTheCachedLanguageFiles()
        {
            TestDevice.Init();
            await AllServices.LocalizationCache.InitAsync();
            AppResources.SetIso("fra");
            Assert.Equal("Oui", AppResources.Yes);

            await AllServices.LocalizationCache.WriteFileContentAsync("config", "<DynamicAppConfig><Languages><Language><Iso>en</Iso><Hash>1</Hash></Language><Language><Iso>fr</Iso><Hash>2</Hash></Language></Languages></DynamicAppConfig>");
            await AllServices.LocalizationCache.WriteFileContentAsync("fr.xml", "<root><data name=\"Yes\"><value>Oui !</value></data></root>");
            await AllServices.LocalizationCache.WriteFileContentAsync("en.xml", "<root><data name=\"No\"><value>No</value></data></root>");
            AppResources.ResourceManager.Refresh();

            Assert.Equal("Oui !", AppResources.Yes);
            Assert.Equal("No", AppResources.No);
            AppResources.SetIso("en");
            Assert.Equal("No", AppResources.No);
        }
    }

    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }

    /// <summary>
    /// One device folder for the test run, as the console host gives one per brand.
    /// </summary>
    public static class TestDevice
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "talreren-tests-" + Guid.NewGuid().ToString("N"));

        public static void Init()
        {
            Environment.SetEnvironmentVariable("TALREREN_DEVICE_DIR", Folder);
        }
    }
}
