// Stand-in for the POS back-office host: the program. Usage: BackOfficeHost.exe host.json login [--tour] [step ...]
// It signs the user in, starts the back-office plug-in beside it and shows its tabs in a window until the
// window is closed. With --tour it plays the user instead: it opens every tab in turn, prints what each
// shows and the dialogs it closed, and closes the window. Steps play the user in the order given, then the
// host closes: open:TAB prints what the tab shows; click:TAB:BUTTON fills the tab's fields given after it
// (NAME=TEXT) and clicks the button (by name or caption); answer:FORM:BUTTON fills such a dialog with the
// fields after it and clicks its button whenever one opens; wait:SECONDS lets the plug-in work. Closed, it ends its process.
using System;
using System.Linq;

namespace BackOfficeHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // The back office ends its process when it closes and never unloads the plug-in, whose services (timers,
            // the SDK's alarm thread, the UI dispatcher) run until then; under Mono the unload of the plug-in's domain
            // could wait for ever after the face scanner's steps. The host ends its process instead.
            Environment.Exit(Run(args));
            return 0;
        }

        private static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: BackOfficeHost.exe host.json login [--tour] [step ...]");
                return 2;
            }
            var tour = args.Contains("--tour");
            var steps = args.Skip(2).Where(a => a != "--tour").ToList();
            BackOfficeHost host;
            try
            {
                host = BackOfficeHost.Start(args[0], args[1], AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, tour || steps.Count > 0);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[host] the plug-in did not start: {e}");
                return 1;
            }
            try
            {
                Console.WriteLine("[host] tabs: " + string.Join(" | ", host.Tabs));
                for (var i = 0; i < steps.Count; i++)
                {
                    var step = steps[i].Split(new[] { ':' }, 3);
                    var fields = steps.Skip(i + 1).TakeWhile(a => a.Contains("=")).ToArray();
                    i += fields.Length;
                    Console.WriteLine($"[host] {steps[i - fields.Length]} {string.Join(" ", fields)}");
                    if (step[0] == "open")
                        Console.WriteLine("  " + host.Open(step[1]).Replace("\n", "\n  "));
                    else if (step[0] == "click")
                        host.Click(step[1], step[2], fields);
                    else if (step[0] == "answer")
                        host.Answer(step[1], fields, step[2]);
                    else if (step[0] == "wait")
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(double.Parse(step[1])));
                }
                if (!tour && steps.Count == 0)
                {
                    host.WaitClosed();
                    return 0;
                }
                foreach (var tab in tour ? host.Tabs : new string[0])
                {
                    var id = tab.Substring(0, tab.IndexOf(':'));
                    Console.WriteLine($"[host] tab {tab}");
                    Console.WriteLine("  " + host.Open(id).Replace("\n", "\n  "));
                }
                foreach (var dialog in host.Dialogs)
                    Console.WriteLine($"[host] dialog closed: {dialog}");
                Console.WriteLine("[host] closing");
            }
            finally
            {
                host.Close();
            }
            return 0;
        }
    }
}
