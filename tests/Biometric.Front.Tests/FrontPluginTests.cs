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
    /// for the test class, or one for a test that changes the data it starts with.</summary>
    public sealed class ServerStandIn : IDisposable
    {
        private readonly Process _process;
        private readonly string _data = Path.Combine(Path.GetTempPath(), $"front-server-{Guid.NewGuid():N}.json");

        public ServerStandIn() : this(null)
        {
        }

        internal ServerStandIn(Action<JObject> change)
        {
            Port = FreePort();
            var data = JObject.Parse(FrontPluginTests.AtPort(File.ReadAllText(Path.Combine(FrontPluginTests.Bin, "server-data.json")), Port));
            change?.Invoke(data);
            File.WriteAllText(_data, data.ToString());
            _process = Run("BiometricServer", $"{Port} \"{_data}\"");
        }

        public static int FreePort()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts a stand-in program built beside the tests and waits for its first line.</summary>
        public static Process Run(string name, string arguments)
        {
            var program = typeof(ServerStandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == name).Value;
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\" {arguments}") { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
            return process;
        }

        public int Port { get; }

        /// <summary>What the server holds, as it last wrote its data file.</summary>
        public JObject Data => JObject.Parse(File.ReadAllText(_data));

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            File.Delete(_data);
        }
    }

    /// <summary>The Hikvision terminal stand-in (stubs/HikvisionTerminal), its user admin:admin.</summary>
    public sealed class TerminalStandIn : IDisposable
    {
        private readonly Process _process;
        private readonly int _eventPort = ServerStandIn.FreePort();

        public TerminalStandIn()
        {
            _process = ServerStandIn.Run("HikvisionTerminal", $"{Port} {_eventPort} admin:admin");
        }

        public int Port { get; } = ServerStandIn.FreePort();

        /// <summary>A card read at the terminal after the key given was pressed (1 check-in, 2 check-out).</summary>
        public void Swipe(string card, int key)
        {
            using (var web = new System.Net.WebClient())
                web.UploadString($"http://127.0.0.1:{_eventPort}/event?card={card}&key={key}", "");
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    /// <summary>The front plug-in in the host stand-in (stubs/FrontHost), run under Mono as its own process in a
    /// folder of its own. The tests of one class run one after another: those of the windows' logic use the
    /// plug-in's classes in this process too.</summary>
    public partial class FrontPluginTests : IClassFixture<ServerStandIn>, IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly ServerStandIn _server;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "front-plugin-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _output = new List<string>();
        private Process _host;
        /// <summary>A server of the test's own, when it starts with other data.</summary>
        private ServerStandIn _ownServer;
        private TerminalStandIn _terminal;
        /// <summary>The host's data file (users, roles, the current user) as the test leaves it.</summary>
        private readonly JObject _hostData = JObject.Parse(File.ReadAllText(Path.Combine(Bin, "host.json")));
        /// <summary>Files of the plug-in's data folder as a previous run left them, by name.</summary>
        private readonly Dictionary<string, JToken> _cached = new Dictionary<string, JToken>();

        public FrontPluginTests(ServerStandIn server)
        {
            _server = server;
        }

        public void Dispose()
        {
            if (_host != null && !_host.HasExited)
                _host.Kill();
            _host?.WaitForExit();
            _ownServer?.Dispose();
            _terminal?.Dispose();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        public static string AtPort(string text, int port) => text.Replace("127.0.0.1:5180", "127.0.0.1:" + port);

        /// <summary>Starts the host with the shipped config, its settings changed as given (a null value drops
        /// the setting), in the plug-in's file and in the host program's configuration.</summary>
        private void Start(params (string Name, string Value)[] settings)
        {
            Directory.CreateDirectory(Path.Combine(_folder, "data"));
            foreach (var file in Directory.GetFiles(Bin))
                File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)), true);
            File.WriteAllText(Path.Combine(_folder, "host.json"), _hostData.ToString());
            foreach (var file in _cached)
                File.WriteAllText(Path.Combine(_folder, "data", file.Key), file.Value.ToString());
            foreach (var configFile in new[] { "Biometric.Front.dll.config", "FrontHost.exe.config" })
            {
                var config = AtPort(File.ReadAllText(Path.Combine(Bin, configFile)), Server.Port);
                foreach (var (name, value) in settings)
                    config = new Regex($@"\s*<setting name=""{name}"" serializeAs=""String"">\s*<value>[^<]*</value>\s*</setting>")
                        .Replace(config, value == null ? "" : $@"<setting name=""{name}"" serializeAs=""String""><value>{value}</value></setting>");
                File.WriteAllText(Path.Combine(_folder, configFile), config);
            }
            var start = new ProcessStartInfo("mono", "FrontHost.exe host.json") { WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables["ZKFP_SCAN_FOLDER"] = Directory.CreateDirectory(Path.Combine(_folder, "SN-0001")).FullName;
            lock (_output) _output.Clear();
            _host = Process.Start(start);
            _host.OutputDataReceived += (_, e) => { lock (_output) _output.Add(e.Data); };
            _host.BeginOutputReadLine();
        }

        private ServerStandIn Server => _ownServer ?? _server;

        /// <summary>The nth line of the host's output with the text, waited for.</summary>
        private string WaitForLine(string text, int nth = 1)
        {
            for (var i = 0; i < 300; i++, Thread.Sleep(100))
                lock (_output)
                    if (_output.Where(l => l != null && l.Contains(text)).Skip(nth - 1).FirstOrDefault() is string line)
                        return line;
            lock (_output)
                throw new TimeoutException($"No line with \"{text}\" from the host; its last lines:\n" + string.Join("\n", _output.Skip(_output.Count - 30)));
        }

        private int Lines(string text)
        {
            lock (_output)
                return _output.Count(l => l != null && l.Contains(text));
        }

        /// <summary>Presses a button of the plug-ins menu, once the plug-in has started.</summary>
        private void Press(string caption)
        {
            WaitForLine("[host notification] Biometric Plugin: Plug-in version");
            _host.StandardInput.WriteLine(caption);
        }

        /// <summary>Presses Enter in the host and waits for it to end.</summary>
        private int Close()
        {
            _host.StandardInput.WriteLine();
            if (!_host.WaitForExit(30000))
                WaitForLine("the host has ended");
            return _host.ExitCode;
        }

        private JToken Cached(string file) => JToken.Parse(File.ReadAllText(Path.Combine(_folder, "data", file)));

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

            var controllers = (JArray)Cached("deviceCache.json");
            Assert.Contains(controllers, c => (string)c["title"] == "Face terminal");
            Assert.All(controllers, c => Assert.Equal(1, (int)c["org_unit"]));
            Assert.Equal(new[] { 1, 2, 3 }, Cached("employeeCache.json").Select(e => (int)e["id"]));
            Assert.Equal(owner, (int)Cached(read).Single()["owner"]);
            // the edition reported to the server: plugin type 1 (module 36050118), for this organisation only
            Assert.Equal(new[] { 1, 0 }, Server.Data["org_auth/organization"].Select(o => (int)o["plugin_type"]));
            Assert.Empty(Cached(skipped));
        }
    }
}
