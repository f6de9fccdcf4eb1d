/*
 * Turns a recognised scan into a sign-in on the front host. OnCardRolled matches the scanned
 * employee's ExtId against the host's user ids, filters the user by the role mode cached by the
 * plug-in when MultiControl is on, and then calls SignIn. The constructor and Dispose only log, so
 * the service holds no state between scans. Any exception inside the handler, including a null
 * Employee on the event, is logged and swallowed, so a bad scan never reaches the caller.
 */
using System;
using System.Linq;
using Biometric.ApiClient.Models;
using Biometric.Front.DTOs;
using Biometric.Front.Properties;
using Resto.Front.Api;

namespace Biometric.Front.Services
{
    /// <summary>
    /// Signs the employee whose fingerprint or face was recognised in to the front host. Scans in the
    /// time-control modes go to TimeControlService instead; in MultiControl only employees whose role mode
    /// is Main sign in.
    /// </summary>
    public class FrontAuthSevice : IDisposable
    {
        public FrontAuthSevice()
        {
            PluginContext.Log.Info($"[{nameof(FrontAuthSevice)}] Created");
        }

        public void OnCardRolled(BiometricEventDTO biometricEvent)
        {
            // This check runs before the user lookup, so in either time-control mode no lookup,
            // error message or sign-in happens here.
            if (Properties.Settings.Default.TimeControl || Properties.Settings.Default.FaceScannerTimeControl)
                return;
            try
            {
                var user = PluginContext.Operations.TryGetUserById(biometricEvent.Employee.ExtId);
                if (user == null)
                {
                    PluginContext.Log.Warn($"[{nameof(FrontAuthSevice)}:{nameof(OnCardRolled)}] Employee with card {biometricEvent.Employee.Card} and external id {biometricEvent.Employee.ExtId} is not a user here");
                    PluginContext.Operations.AddErrorMessage(Resources.CouldNotFindUser, Resources.ProductName);
                    return;
                }
                if (Properties.Settings.Default.MultiControl)
                {
                    // The role named ACS is skipped, so it never decides the mode. The first
                    // cached role that is not deleted and matches any remaining host role wins, in
                    // cache order. When nothing matches, or the match's mode is not Main, the scan
                    // is dropped without a message.
                    var roles = PluginContext.Operations.GetUserRoles(user).Where(r => r.Name != "ACS");
                    var roleModel = BiometricPlugin.CacheProvider.GetRoles().FirstOrDefault(rm => !rm.IsDeleted && roles.Any(r => r.Id == rm.ExtId));
                    if (roleModel == null || roleModel.Mode != Mode.Main)
                        return;
                }
                PluginContext.Operations.SignIn(user);
                PluginContext.Log.Info($"[{nameof(FrontAuthSevice)}:{nameof(OnCardRolled)}] {user.Name} signed in by {biometricEvent.BiometricType}");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[{nameof(FrontAuthSevice)}:{nameof(OnCardRolled)}] Error: {e}");
            }
        }

        public void Dispose()
        {
            PluginContext.Log.Info($"[{nameof(FrontAuthSevice)}] Disposed");
        }
    }
}
