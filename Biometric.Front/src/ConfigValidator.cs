/*
 * Checks at start-up that the plugin's .config file declares every setting the plugin depends on.
 * Validate reads the file as raw text and looks for each setting's XML element. On success it logs
 * the effective values. If an element is missing it shows an error on the terminal, and every
 * failure, including a missing or unreadable file, is logged and rethrown so the caller's start-up
 * stops.
 */
using System;
using System.IO;
using Biometric.Front.Properties;
using Resto.Front.Api;

namespace Biometric.Front
{
    public class ConfigValidator
    {
        /// <summary>
        /// The values logged below come from this loaded settings object, not from the text checked
        /// in Validate.
        /// </summary>
        private static readonly Properties.Settings _config = Properties.Settings.Default;

        public static void Validate()
        {
            try
            {
                // The path comes from replacing the DLL file name in this assembly's location, so
                // the config file is expected as Biometric.Front.dll.config beside the DLL.
                var folder = System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("Biometric.Front.dll", "Biometric.Front.dll.config");
                PluginContext.Log.Info($"[ConfigValidator:Validate] Config path: {folder}");
                using (StreamReader sr = new StreamReader(folder))
                {
                    string config = sr.ReadToEnd();
                    // A plain substring test. Each of the eleven setting elements must appear
                    // exactly as written, with name before serializeAs and single spaces. Only
                    // their presence is checked, not their values.
                    if (config.Contains($@"<setting name=""FingerMain"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""TimeControl"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""MultiControl"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""FaceScannerMain"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""FaceScannerTimeControl"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""ScannerIp"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""IfCardProblems"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""TimeOutTimeControl"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""UseAlternativeAuthorizationMethod"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""CountOfAuthAttempt"" serializeAs=""String"">")
                        && config.Contains($@"<setting name=""UseWpfNotifications"" serializeAs=""String"">")
                        )
                    {
                        PluginContext.Log.Info($"[ConfigValidator:Validate] Config passed validation");
                        PluginContext.Log.Info($"[ConfigValidator:Validate] Config: \n" +
                                               $"FingerMain: {_config.FingerMain}\n" +
                                               $"TimeControl: {_config.TimeControl}\n" +
                                               $"MultiСontrol: {_config.MultiControl}\n" +
                                               $"FaceScannerMain: {_config.FaceScannerMain}\n" +
                                               $"FaceScannerTimeControl: {_config.FaceScannerTimeControl}\n" +
                                               $"ScannerIp: {_config.ScannerIp}\n" +
                                               $"IfCardProblems: {_config.IfCardProblems}\n" +
                                               $"TimeOutTimeControl: {_config.TimeOutTimeControl}\n" +
                                               $"UseAlternativeAuthorizationMethod: {_config.UseAlternativeAuthorizationMethod}\n" +
                                               $"CountOfAuthAttempt: {_config.CountOfAuthAttempt}\n" +
                                               $"UseWpfNotifications: {_config.UseWpfNotifications}\n");
                    }
                    else
                    {
                        // The terminal message is shown before throwing; the throw lands in the
                        // catch below, which logs and rethrows it.
                        PluginContext.Operations.AddErrorMessage($"Config didn't pass validation", Resources.ProductName);
                        throw new Exception($"Config didn't pass validation");
                    }
                   
                }
            }
            catch (Exception e)
            {
                // Logged at Info level, then rethrown to the caller for every failure.
                PluginContext.Log.Info($"[ConfigValidator:Validate] Error: {e}");
                throw e;
            }
        }
    }
}
