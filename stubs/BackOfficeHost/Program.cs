// Stand-in for the POS back-office host: the program. Usage: BackOfficeHost.exe host.json login [--tour]
// It signs the user in, starts the back-office plug-in beside it and shows its tabs in a window until the
// window is closed. With --tour it plays the user instead: it opens every tab in turn, prints what each
// shows and the dialogs it closed, and closes the window.
using System;
using System.Linq;

namespace BackOfficeHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: BackOfficeHost.exe host.json login [--tour]");
                return 2;
            }
            var tour = args.Contains("--tour");
            BackOfficeHost host;
            try
            {
                host = BackOfficeHost.Start(args[0], args[1], AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, tour);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[host] the plug-in did not start: {e}");
                return 1;
            }
            using (host)
            {
                Console.WriteLine("[host] tabs: " + string.Join(" | ", host.Tabs));
                if (!tour)
                {
                    host.WaitClosed();
                    return 0;
                }
                foreach (var tab in host.Tabs)
                {
                    var id = tab.Substring(0, tab.IndexOf(':'));
                    Console.WriteLine($"[host] tab {tab}");
                    Console.WriteLine("  " + host.Open(id).Replace("\n", "\n  "));
                }
                foreach (var dialog in host.Dialogs)
                    Console.WriteLine($"[host] dialog closed: {dialog}");
                Console.WriteLine("[host] closing");
            }
            return 0;
        }
    }
}
