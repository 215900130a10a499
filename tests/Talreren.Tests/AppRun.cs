extern alias server;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Talreren.Tests
{
    /// <summary>
    /// A run of the program as a user starts it: the server replacement (here, in the test's own
    /// process, so that a test may set its billing) and a brand on the console host, driven by the
    /// host's commands. Each run has a fresh server and, unless given, a fresh device folder.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public const string SignIn = "wait\ntype 3 alice\ntype 5 alice123\ntap 6\nwait 3\n";

        // What the host printed from the last occurrence of a command on.
        public static string After(string output, string command)
        {
            var at = output.LastIndexOf("> " + command);
            Assert.True(at >= 0, output);
            return output.Substring(at);
        }

        readonly WebApplication server;

        public AppRun()
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Logging.ClearProviders();
            server = builder.Build();
            Store = new server::TalrerenServer.Store(AppContext.BaseDirectory);
            server::TalrerenServer.Routes.Map(server, Store);
            server.StartAsync().GetAwaiter().GetResult();
            Address = server.Urls.First() + "/";
        }

        public string Address { get; }

        /// <summary>
        /// The server's state, for a test to look at what reached it.
        /// </summary>
        public server::TalrerenServer.Store Store { get; }

        public string Device { get; set; } = Path.Combine(Path.GetTempPath(), "talreren-device-" + Guid.NewGuid().ToString("N"));

        static string Root
        {
            get
            {
                var folder = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(folder.FullName, "Talreren.sln")))
                {
                    folder = folder.Parent;
                }
                return folder.FullName;
            }
        }

        /// <summary>
        /// Starts the brand, types the script and returns what the host printed once the app ends.
        /// The brand "Test" is the test head, with the sign-in options given.
        /// </summary>
        public string Run(string brand, string script, string testOptions = null)
        {
            var bin = Path.Combine("bin", "Debug", "net10.0");
            var host = Path.Combine(Root, "stubs", "Talreren.Host", bin, "Talreren.Host.dll");
            if (brand == "Test")
            {
                brand = "\"" + Path.Combine(Root, "tests", "Talreren.TestHead", bin, "Talreren.TestHead.dll") + "\"";
            }
            var start = new ProcessStartInfo("dotnet", $"\"{host}\" {brand} \"{Device}\" {Address}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["TALREREN_TEST_OPTIONS"] = testOptions ?? "";
            using var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(script.Replace("\r", "") + "quit\n");
            process.StandardInput.Close();
            if (!process.WaitForExit(180000))
            {
                process.Kill(true);
            }
            return output.Result + error.Result;
        }

        public void Dispose()
        {
            server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
