/*
 * Runs the plugin's start-up steps and retries them on a timer until they succeed. Build is called
 * once directly and later as the timer's Elapsed handler. A lock and BiometricPlugin.IsStarted let
 * the steps complete only once, and each failed attempt arms a new timer for the next try.
 */
using System;
using System.Threading;
using System.Timers;
using Resto.Front.Api;
using Biometric.Front.Properties;
using Biometric.Front.Services;
using Timer = System.Timers.Timer;

namespace Biometric.Front
{
    internal class PluginBuilder
    {
        private Timer _timer;
        private readonly object _lock = new object();

        public void Build(object source = null, ElapsedEventArgs e = null)
        {
            // Retry delay in minutes, never below 5: a setting of 2 gives 5, and a setting of 10
            // stays 10.
            int timeout = Properties.Settings.Default.PluginRestartTimeout < 5 ? 5 : Properties.Settings.Default.PluginRestartTimeout;
            PluginContext.Log.Info($"[PluginBuilder:Build] Start with timeout: {timeout} minutes");

            // The previous retry timer is discarded first, so one that has just fired does not
            // keep running beside the new one.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }

            // Serializes a direct call and a timer-driven call; whichever comes second sees
            // IsStarted and returns.
            lock (_lock)
            {
                if (BiometricPlugin.IsStarted)
                {
                    PluginContext.Log.Warn("[PluginBuilder:Build] Plugin alredy built");
                    return;
                }

                try
                {
                    var updater = new PluginTypeUpdater();
                    updater.Update();

                    // The steps run in this order, and any exception skips the rest.
                    // BiometricBiometricApiClient.Configure catches its own errors, so a failure
                    // there does not cause a retry.
                    BiometricPlugin.ControllerManagementService.Configure();
                    BiometricPlugin.SynchronizationService.StartSynchronization();
                    BiometricPlugin.BiometricBiometricApiClient.Configure();
                    BiometricPlugin.IikoBiometricApiClient.Configure();
                    BiometricPlugin.LimitAttendanceDurationService.Start();

                    // Set only after every step has returned, which unlocks the plugin's menu
                    // handlers.
                    BiometricPlugin.IsStarted = true;
                    
                    PluginContext.Operations.AddNotificationMessage(
                        $"{Resources.PluginVers} {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version} {Resources.Started}",
                        Resources.ProductName, TimeSpan.FromSeconds(60));

                    PluginContext.Log.Info($"[PluginBuilder:Build] Plugin built successfully");
                }
                catch (Exception x)
                {
                    PluginContext.Log.Error(
                        $"[PluginBuilder:Build] Error occurred during the plugin startup, next try to startup in {timeout} minutes, error details: {x}");
                    PluginContext.Operations.AddErrorMessage(
                        $"{Resources.PluginNotStarted} {timeout} {Resources.Minutes}",
                        Resources.ProductName, TimeSpan.FromSeconds(30));

                    // A 5-minute timeout gives an interval of 300000 ms; the Elapsed handler calls
                    // Build again, which disposes this timer before retrying.
                    _timer = new Timer(TimeSpan.FromMinutes(timeout).TotalMilliseconds);
                    _timer.Elapsed += this.Build;
                    _timer.Start();
                }
            }
        }
    }
}
