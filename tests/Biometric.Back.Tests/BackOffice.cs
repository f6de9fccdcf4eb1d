using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Threading;
using Biometric.Back;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Biometric.Back.Tests
{
    /// <summary>
    /// The server stand-in on a port of its own, started with the host stand-in's sample data
    /// (this POS server registered) or with its users only, each changed as a test asks; the host
    /// data and configuration point the plug-in at it. The plug-in's files (log, caches) and the
    /// desktop lie in a folder of this office.
    /// </summary>
    public class BackOffice : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "back-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;
        private readonly string _hostFile;
        private readonly string _configFile;
        private readonly string _serverFile;

        // WinForms needs an X display: without one, a virtual one is started for this test run, on a display
        // number it finds free, and stopped (so that it frees the number) when the run ends.
        private static readonly Lazy<bool> Display = new Lazy<bool>(() =>
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return true;
            var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            EventHandler stop = (s, e) =>
            {
                if (!xvfb.HasExited)
                    Process.Start("kill", xvfb.Id.ToString()).WaitForExit();
            };
            AppDomain.CurrentDomain.DomainUnload += stop;
            AppDomain.CurrentDomain.ProcessExit += stop;
            return true;
        });

        public BackOffice(bool registered = true, Action<JObject> server = null, Action<JObject> host = null)
        {
            _ = Display.Value;
            Directory.CreateDirectory(_folder);
            Port = FreePort();
            var sample = Metadata("HostFolder");
            var data = JObject.Parse(File.ReadAllText(Path.Combine(sample, "server.json")).Replace("5080", Port.ToString()));
            if (!registered)
                data = new JObject { ["user"] = data["user"] };
            server?.Invoke(data);
            _serverFile = Write("server.json", data.ToString());
            var hostData = JObject.Parse(File.ReadAllText(Path.Combine(sample, "host.json")).Replace("5080", Port.ToString()));
            host?.Invoke(hostData);
            _hostFile = Write("host.json", hostData.ToString());
            _configFile = Write("plugin.config", File.ReadAllText(Path.Combine(sample, "App.config")).Replace("5080", Port.ToString())
                .Replace("\"scans\"", $"\"{Path.Combine(_folder, "scans")}\"").Replace("\"alarms\"", $"\"{Path.Combine(_folder, "alarms")}\""));
            _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Metadata("BiometricServer")}\" {Port} \"{_serverFile}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            for (var i = 0; i < 100 && !Listening(Port); i++)
                Thread.Sleep(100);
        }

        public int Port { get; }

        public string Folder => _folder;

        /// <summary>Starts the host stand-in for that user; the plug-in keeps its files in this office.</summary>
        public global::BackOfficeHost.BackOfficeHost Start(string login)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_folder, "config"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(_folder, "desktop"));
            return global::BackOfficeHost.BackOfficeHost.Start(_hostFile, login, _configFile, answerDialogs: true);
        }

        public JObject ServerData => JObject.Parse(File.ReadAllText(_serverFile));

        public JObject HostData => JObject.Parse(File.ReadAllText(_hostFile));

        /// <summary>The live records of a resource on the server stand-in.</summary>
        public JObject[] Records(string resource) =>
            (ServerData[resource] ?? new JArray()).Cast<JObject>().Where(o => !(bool)o["is_deleted"]).ToArray();

        /// <summary>Reads until the condition holds, for at most ten seconds.</summary>
        public static T Until<T>(Func<T> read, Func<T, bool> done)
        {
            var value = read();
            for (var i = 0; i < 50 && !done(value); i++)
            {
                Thread.Sleep(200);
                value = read();
            }
            return value;
        }

        /// <summary>Writes one of the plug-in's cache files (in its application data folder), before it starts.</summary>
        public void Cache(string file, object value)
        {
            var folder = string.Concat(Path.Combine(_folder, "config"), "\\iiko");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, file), JsonConvert.SerializeObject(value));
        }

        /// <summary>Drops a file into a folder of this office (e.g. "alarms": a card read at the face terminal).</summary>
        public void Drop(string folder, string name, string text)
        {
            Directory.CreateDirectory(Path.Combine(_folder, folder));
            File.WriteAllText(Path.Combine(_folder, folder, name + ".tmp"), text);
            File.Move(Path.Combine(_folder, folder, name + ".tmp"), Path.Combine(_folder, folder, name));
        }

        /// <summary>The plug-in's log of today for the host's department.</summary>
        public string PluginLog()
        {
            var file = Path.Combine(_folder, "config", "iiko/CashServer/Logs/Biometric.Back_" + DateTime.Now.ToString("yyyy.MM.dd") + "_Test restaurant.log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>A text of the plug-in's resources.</summary>
        public static string Text(string name) =>
            new ResourceManager("Biometric.Back.Properties.Resources", typeof(BiometricPlugin).Assembly).GetString(name);

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(_folder, true);
        }

        private string Write(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        internal static string Metadata(string key) =>
            typeof(BackOffice).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The Hikvision terminal stand-in (user admin, password admin) on a port of its own, with its event trigger port.
    /// </summary>
    public sealed class Terminal : IDisposable
    {
        private readonly Process _process;

        public Terminal()
        {
            Port = BackOffice.FreePort();
            EventPort = BackOffice.FreePort();
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{BackOffice.Metadata("HikvisionTerminal")}\" {Port} {EventPort} admin:admin") { UseShellExecute = false, RedirectStandardOutput = true });
            for (var i = 0; i < 100 && !BackOffice.Listening(EventPort); i++)
                Thread.Sleep(100);
        }

        public int Port { get; }

        public int EventPort { get; }

        /// <summary>The server's record of a controller that is this terminal; its SDK port is the event port.</summary>
        public JObject Controller(int id, string title, int model) => new JObject
        {
            ["id"] = id, ["controller_id"] = Guid.NewGuid(), ["title"] = title, ["controller_model"] = model, ["working_mode"] = 1, ["org_unit"] = 1, ["zone"] = 1,
            ["connection_properties"] = new JObject { ["Ip"] = "127.0.0.1", ["WebPort"] = Port, ["ApiPort"] = EventPort, ["Login"] = "admin", ["Pass"] = "admin" },
            ["is_deleted"] = false,
        };

        /// <summary>A card read at the terminal after the attendance key given was pressed.</summary>
        public void Swipe(string card, int key)
        {
            using (var client = new WebClient())
                client.UploadString($"http://127.0.0.1:{EventPort}/event?card={card}&key={key}", "");
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    public sealed class RegisteredServer : BackOffice
    {
    }

    public sealed class UnregisteredServer : BackOffice
    {
        public UnregisteredServer() : base(false)
        {
        }
    }
}
