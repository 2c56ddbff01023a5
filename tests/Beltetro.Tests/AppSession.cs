using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Beltetro.Tests
{
    /// <summary>
    /// A fresh server stand-in on a free loopback port and the app started by the host's own code on the
    /// text device, driven by the device's command language.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public string ServerUrl { get; }
        public string DataFolder { get; }
        public TextDevice Device { get; private set; }
        public StringWriter Output { get; private set; } = new StringWriter();
        readonly Process _server;

        public AppSession()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ServerUrl = "http://127.0.0.1:" + port;
            _server = Process.Start(new ProcessStartInfo("dotnet", $"DataServer.dll --urls {ServerUrl}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            using var http = new HttpClient();
            for (var i = 0; ; i++)
            {
                try
                {
                    http.GetStringAsync(ServerUrl + "/api/countries").Wait();
                    break;
                }
                catch (Exception) when (i < 100)
                {
                    Thread.Sleep(200);
                }
            }
            DataFolder = Path.Combine(Path.GetTempPath(), "beltetro-test-" + Guid.NewGuid().ToString("N"));
            Start();
        }

        /// <summary>Starts the app (again) on the same data folder.</summary>
        public void Start()
        {
            Output = new StringWriter();
            UseOwnDatabase();
            Device = Host.Platform.Start(DataFolder, Output);
        }

        /// <summary>Quits the app as the device's quit does and starts it again.</summary>
        public void Restart()
        {
            Device.Stop();
            Start();
        }

        public Task<string> Do(string command) => Device.Command(command);

        public async Task<string> SignIn(string user = "demo", string password = "Demo123")
        {
            await Do("type ServerAddressEntry " + ServerUrl);
            await Do("type UsernameEntry " + user);
            await Do("type PasswordEntry " + password);
            return await Do("tap Sign in");
        }

        /// <summary>Signs in and opens a workspace: the main screen with its first dashboard.</summary>
        public async Task<string> OpenWorkspace(string name = "Demo Trading")
        {
            await SignIn();
            return await Do("tap " + name);
        }

        public void Dispose()
        {
            Device?.Stop();
            try
            {
                _server.Kill(true);
            }
            catch (InvalidOperationException)
            {
            }
            _server.Dispose();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Stops the server stand-in, as when the network is gone.</summary>
        public void StopServer()
        {
            _server.Kill(true);
            _server.WaitForExit();
        }

        /// <summary>
        /// App.Database is one per process and opens on first use: each start opens it anew, as a new
        /// process would, in this session's data folder.
        /// </summary>
        void UseOwnDatabase()
        {
            typeof(Beltetro.App).GetField("_Database", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, new Lazy<Beltetro.Data.OfflineDatabase>(() => new Beltetro.Data.OfflineDatabase(
                    Xamarin.Forms.DependencyService.Get<Beltetro.Interfaces.IFileHelper>().GetLocalFilePath("offline.db3"))));
        }
    }
}
