using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Biometric.Front.Tests
{
    /// <summary>The server stand-in with the front run's data (stubs/FrontHost/server-data.json), one process
    /// for the test class.</summary>
    public sealed class ServerStandIn : IDisposable
    {
        private readonly Process _process;
        private readonly string _data = Path.Combine(Path.GetTempPath(), $"front-server-{Guid.NewGuid():N}.json");

        public ServerStandIn()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            Port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(_data, FrontPluginTests.AtPort(File.ReadAllText(Path.Combine(FrontPluginTests.Bin, "server-data.json")), Port));
            var server = typeof(ServerStandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BiometricServer").Value;
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" {Port} \"{_data}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            _process.StandardOutput.ReadLine();
        }

        public int Port { get; }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            File.Delete(_data);
        }
    }

    /// <summary>The front plug-in in the host stand-in (stubs/FrontHost), run under Mono as its own process in a
    /// folder of its own.</summary>
    public class FrontPluginTests : IClassFixture<ServerStandIn>, IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly ServerStandIn _server;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "front-plugin-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _output = new List<string>();
        private Process _host;

        public FrontPluginTests(ServerStandIn server)
        {
            _server = server;
        }

        public void Dispose()
        {
            if (_host != null && !_host.HasExited)
                _host.Kill();
            _host?.WaitForExit();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        public static string AtPort(string text, int port) => text.Replace("127.0.0.1:5180", "127.0.0.1:" + port);

        /// <summary>Starts the host with the shipped config, its settings changed as given (a null value drops
        /// the setting), in the plug-in's file and in the host program's configuration.</summary>
        private void Start(params (string Name, string Value)[] settings)
        {
            Directory.CreateDirectory(_folder);
            foreach (var file in Directory.GetFiles(Bin))
                File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)));
            foreach (var configFile in new[] { "Biometric.Front.dll.config", "FrontHost.exe.config" })
            {
                var config = AtPort(File.ReadAllText(Path.Combine(Bin, configFile)), _server.Port);
                foreach (var (name, value) in settings)
                    config = new Regex($@"\s*<setting name=""{name}"" serializeAs=""String"">\s*<value>[^<]*</value>\s*</setting>")
                        .Replace(config, value == null ? "" : $@"<setting name=""{name}"" serializeAs=""String""><value>{value}</value></setting>");
                File.WriteAllText(Path.Combine(_folder, configFile), config);
            }
            var start = new ProcessStartInfo("mono", "FrontHost.exe host.json") { WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables["ZKFP_SCAN_FOLDER"] = Directory.CreateDirectory(Path.Combine(_folder, "SN-0001")).FullName;
            _host = Process.Start(start);
            _host.OutputDataReceived += (_, e) => { lock (_output) _output.Add(e.Data); };
            _host.BeginOutputReadLine();
        }

        private string WaitForLine(string text)
        {
            for (var i = 0; i < 300; i++, Thread.Sleep(100))
                lock (_output)
                    if (_output.FirstOrDefault(l => l != null && l.Contains(text)) is string line)
                        return line;
            throw new TimeoutException($"No line with \"{text}\" from the host");
        }

        /// <summary>Presses Enter in the host and waits for it to end.</summary>
        private int Close()
        {
            _host.StandardInput.WriteLine();
            _host.WaitForExit(30000);
            return _host.ExitCode;
        }

        private JArray Cached(string file) => JArray.Parse(File.ReadAllText(Path.Combine(_folder, "data", file)));

        [Fact]
        public void StartsInTheHostAndAddsItsThreeMenuButtons()
        {
            Start();
            Assert.Equal("[host] plug-ins menu: Close | Employee registration | Synchronize devices", WaitForLine("[host] plug-ins menu:"));
            WaitForLine("[host notification] Biometric Plugin: Plug-in version");
            Assert.Equal(0, Close());
        }

        /// <summary>The constructor still ends; the build retries on its timer, never sooner than in 5 minutes.</summary>
        [Fact]
        public void WithTheServerDownTheBuildWaitsForItsRetry()
        {
            Start(("BiometricServerAddress", "http://127.0.0.1:1/"), ("PluginRestartTimeout", "2"));
            Assert.EndsWith("not started! Contact the plugin developer! 5 min", WaitForLine("[host error] Biometric Plugin:"));
            Assert.Equal("[host] plug-ins menu: Close | Employee registration | Synchronize devices", WaitForLine("[host] plug-ins menu:"));
            Assert.Equal(0, Close());
        }

        [Fact]
        public void AnIncompleteConfigStopsTheStartWithTheValidatorsMessage()
        {
            Start(("UseWpfNotifications", null));
            WaitForLine("[host error] Biometric Plugin: Config didn't pass validation");
            WaitForLine("[host] the plug-in did not start: Config didn't pass validation");
            Assert.True(_host.WaitForExit(30000));
            Assert.Equal(1, _host.ExitCode);
        }

        /// <summary>Fingerprint modes read fingerprints, face modes faces; both read the controllers of the
        /// organisation's unit (the other organisation's stays out) and all employees, the deleted too. (No face
        /// terminal is there, so the face pass ends with an error after the reads.)</summary>
        [Theory]
        [InlineData("TimeControl", "fingerprintCache.json", 2, "faceCache.json")]
        [InlineData("FaceScannerMain", "faceCache.json", 1, "fingerprintCache.json")]
        public void TheBuildStepReadsTheServersDataIntoTheCache(string mode, string read, int owner, string skipped)
        {
            Start(("TimeControl", mode == "TimeControl" ? "True" : "False"), (mode, "True"));
            WaitForLine("[host notification] Biometric Plugin: Plug-in version");
            WaitForLine("Biometric Plugin: Synchronization completed");
            Close();

            var controllers = Cached("deviceCache.json");
            Assert.Contains(controllers, c => (string)c["title"] == "Face terminal");
            Assert.All(controllers, c => Assert.Equal(1, (int)c["org_unit"]));
            Assert.Equal(new[] { 1, 2, 3 }, Cached("employeeCache.json").Select(e => (int)e["id"]));
            Assert.Equal(owner, (int)Cached(read).Single()["owner"]);
            Assert.Empty(Cached(skipped));
        }
    }
}
