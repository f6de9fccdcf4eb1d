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
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Biometric.Back.Tests
{
    /// <summary>
    /// The server stand-in on a port of its own, started with the host stand-in's sample data
    /// (this POS server registered) or with its users only; the host data and configuration point
    /// the plug-in at it.
    /// </summary>
    public abstract class BackOffice : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "back-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;
        private readonly string _hostFile;
        private readonly string _configFile;
        private readonly string _serverFile;

        // WinForms needs an X display: without one, a virtual one is started for this test run.
        private static readonly Lazy<bool> Display = new Lazy<bool>(() =>
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return true;
            var number = Enumerable.Range(90, 10).First(n => !File.Exists($"/tmp/.X11-unix/X{n}"));
            var xvfb = Process.Start(new ProcessStartInfo("Xvfb", $":{number} -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            EventHandler stop = (s, e) =>
            {
                if (!xvfb.HasExited)
                    xvfb.Kill();
            };
            AppDomain.CurrentDomain.DomainUnload += stop;
            AppDomain.CurrentDomain.ProcessExit += stop;
            for (var i = 0; i < 100 && !File.Exists($"/tmp/.X11-unix/X{number}"); i++)
                Thread.Sleep(100);
            Environment.SetEnvironmentVariable("DISPLAY", $":{number}");
            return true;
        });

        protected BackOffice(bool registered)
        {
            _ = Display.Value;
            Directory.CreateDirectory(_folder);
            var port = FreePort().ToString();
            var sample = Metadata("HostFolder");
            var data = JObject.Parse(File.ReadAllText(Path.Combine(sample, "server.json")).Replace("5080", port));
            if (!registered)
                data = new JObject { ["user"] = data["user"] };
            _serverFile = Write("server.json", data.ToString());
            _hostFile = Write("host.json", File.ReadAllText(Path.Combine(sample, "host.json")).Replace("5080", port));
            _configFile = Write("plugin.config", File.ReadAllText(Path.Combine(sample, "App.config")).Replace("5080", port));
            _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Metadata("BiometricServer")}\" {port} \"{_serverFile}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            for (var i = 0; i < 100 && !Listening(int.Parse(port)); i++)
                Thread.Sleep(200);
        }

        public global::BackOfficeHost.BackOfficeHost Start(string login) =>
            global::BackOfficeHost.BackOfficeHost.Start(_hostFile, login, _configFile, answerDialogs: true);

        public JObject ServerData => JObject.Parse(File.ReadAllText(_serverFile));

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

        private static string Metadata(string key) =>
            typeof(BackOffice).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Listening(int port)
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

    public sealed class RegisteredServer : BackOffice
    {
        public RegisteredServer() : base(true)
        {
        }
    }

    public sealed class UnregisteredServer : BackOffice
    {
        public UnregisteredServer() : base(false)
        {
        }
    }
}
