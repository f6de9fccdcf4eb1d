/*
 * Tests whether the fingerprint-device software is installed, by two separate checks.
 * IsComObjectsExist looks up four COM ProgIDs in a fixed order and logs each one found to the
 * Front plugin log. It returns false at the first one that is missing, so the last logged name
 * shows how far the check got. IsZKObjects needs every listed file to exist on disk. FromProgID
 * lets both checks run on runtimes without COM by turning that case into a "not installed" answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Resto.Front.Api;

namespace Biometric.Front.Helpers {
    internal class ComProcessor {
        private readonly List<string> _x64dlls = new List<string> {
            "commpro.dll", 
            "comms.dll", 
            "plcommpro.dll", 
            "plcomms.dll",
            "plrscagent.dll",
            "plrscomm.dll", 
            "pltcpcomm.dll", 
            "plusbcomm.dll", 
            "rscagent.dll", 
            "rscomm.dll", 
            "tcpcomm.dll", 
            "usbcomm.dll", 
            "usbstd.dll", 
            "zkemkeeper.dll", 
            "zkemsdk.dll"
        };
        
        private readonly string _sysWow64Path = @"C:\Windows\SysWOW64";
        private readonly string _x64Com = @"zkemkeeper.dll";

        /// <summary>
        /// The class registered under the ProgID; null when there is none, and where the runtime has no COM
        /// (Mono), whose lookup throws instead.
        /// </summary>
        private static Type FromProgID(string progId) {
            // Only NotImplementedException is caught; any other exception from the lookup reaches
            // the caller.
            try {
                return Type.GetTypeFromProgID(progId);
            }
            catch (NotImplementedException) {
                return null;
            }
        }

        public bool IsComObjectsExist {
            get {
                // Each lookup runs only if the one before succeeded. For example, if
                // "zkemkeeper.ZKEM.1" is absent, the result is false after two lookups and one log
                // line.
                Type type = FromProgID("zkemkeeper.ZKEM");
                if (type == null) return false;
                Resto.Front.Api.PluginContext.Log.Info("zkemkeeper.ZKEM exist!");
                
                type = FromProgID("zkemkeeper.ZKEM.1");
                if (type == null) return false;
                Resto.Front.Api.PluginContext.Log.Info("zkemkeeper.ZKEM.1 exist!");
                
                type = FromProgID("ZKFPEngXControl.ZKFPEngX");
                if (type == null) return false;
                Resto.Front.Api.PluginContext.Log.Info("ZKFPEngXControl.ZKFPEngX exist!");
                
                type = FromProgID("zkonline.AFXOnlineMain");
                if (type == null) return false;
                Resto.Front.Api.PluginContext.Log.Info("zkonline.AFXOnlineMain exist!");

                // Reached only when all four ProgIDs resolved.
                return true;
            }
        }

        public bool IsZKObjects() {
            var files = new List<string> {
                @"C:\Windows\System32\libcorrect.dll",
                @"C:\Windows\System32\libsilkid.dll",
                @"C:\Windows\System32\libzkfp.dll",
                @"C:\Windows\System32\libzkfpcsharp.dll",
                @"C:\Windows\System32\ZKFPCap.dll",
                @"C:\Windows\System32\fppswsk.dll",
                @"C:\Windows\System32\zkfinger10.dll",
                @"C:\Windows\System32\fpslib.dll",
                @"C:\Windows\System32\zkfpslibLow.dll",
                @"C:\Windows\System32\ZKFPSensors\libsilkidcap.dll",
                @"C:\Windows\System32\ZKFPSensors\libzklibcap.dll",
                @"C:\Program Files (x86)\FPSensor\Biokey\ZKFPSensors\libsilkidcap.dll",
                @"C:\Program Files (x86)\FPSensor\Biokey\ZKFPSensors\libzklibcap.dll",
                @"C:\Program Files (x86)\FPSensor\Biokey\biokey.ocx",
                @"C:\Program Files (x86)\FPSensor\Biokey\libcorrect.dll",
                @"C:\Program Files (x86)\FPSensor\Biokey\libsilkid.dll",
                @"C:\Program Files (x86)\FPSensor\Biokey\mi.dll",
                @"C:\Program Files (x86)\FPSensor\Biokey\USB.dll",
                @"C:\Program Files (x86)\FPSensor\Biokey\usb_dll.dll",
                @"C:\Program Files (x86)\FPSensor\Biokey\wd_utils.dll",
                @"C:\Program Files (x86)\FPSensor\Biokey\ZKFPCap.dll"
            };

            // A single missing path makes the whole result false. File.Exists also gives false
            // when the path cannot be read, so a permissions problem looks like a missing file.
            // The paths are absolute and fixed to the C: drive.
            foreach (var file in files) {
                if (!File.Exists(file)) {
                    return false;
                }
            }

            return true;
        }
    }
}
