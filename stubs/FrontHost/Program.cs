// Stand-in for the POS front host: the program. Usage: FrontHost.exe host.json [menu button caption]
// It creates the front plug-in that lies beside it as the host does (by its public parameterless constructor;
// the plug-in's settings are this program's configuration file, built from Biometric.Front.dll.config), lists
// the plug-ins menu, presses the named button and each caption typed on standard input, and runs until an empty
// line or the end of standard input; then it disposes the plug-in.
using System;
using Biometric.Front;

namespace FrontHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Mono can wait for ever at the end of Main for its own timer and pool threads that the plug-in's timers
            // keep busy; the host ends its process instead, as the POS host does when it closes.
            Environment.Exit(Run(args));
            return 0;
        }

        private static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: FrontHost.exe host.json [menu button caption]");
                return 2;
            }
            var host = new HostServices(args[0]);
            BiometricPlugin plugin;
            try
            {
                plugin = new BiometricPlugin();
            }
            catch (Exception e)
            {
                Console.WriteLine($"[host] the plug-in did not start: {e.Message}");
                return 1;
            }
            using (plugin)
            {
                Console.WriteLine("[host] plug-ins menu: " + string.Join(" | ", host.MenuButtons));
                var caption = args.Length > 1 ? args[1] : null;
                while (true)
                {
                    if (!string.IsNullOrEmpty(caption))
                    {
                        Console.WriteLine($"[host] pressing \"{caption}\"");
                        try
                        {
                            host.Press(caption);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine($"[host] the button failed: {e.GetType().Name}: {e.Message}");
                        }
                    }
                    Console.WriteLine("[host] running; type a menu button caption to press it, or press Enter to close");
                    if (string.IsNullOrEmpty(caption = Console.In.ReadLine()))
                        break;
                }
                Console.WriteLine("[host] closing");
            }
            return 0;
        }
    }
}
