/*
 * Turns scan outcomes into feedback on screen through the single shared Instance. Each method
 * reads UseWpfNotifications at call time, so changing the setting takes effect on the next scan.
 * WPF windows are built inside UiDispatcher.DispatcherCallback, and host messages go through
 * PluginContext.Operations. Dispose only logs.
 */
using System;
using Biometric.Front.Properties;
using Biometric.Front.WPF;
using BeOpen.Front.UI;
using Resto.Front.Api;

namespace Biometric.Front.Services
{
    /// <summary>
    /// Tells the employee the outcome of a scan: in the plug-in's WPF windows when UseWpfNotifications is
    /// on, otherwise as host messages.
    /// </summary>
    public class NotificationService : IDisposable
    {
        public static NotificationService Instance { get; } = new NotificationService();

        public void TimeControlNotification(AttendanceRequestStatus status, string name, string time)
        {
            if (Properties.Settings.Default.UseWpfNotifications)
            {
                UiDispatcher.DispatcherCallback(() => new TimeControlNotificationWPF(name, time, status).Show());
                return;
            }
            // Any status other than the four listed here falls to CouldnotSendAttendence. For
            // example, Opened with name "Alex" and time "09:00" gives "Alex 09:00: " followed by
            // the AttendanceOpen text.
            var message = status == AttendanceRequestStatus.Opened ? Resources.AttendanceOpen
                : status == AttendanceRequestStatus.Closed ? Resources.AttendanceClose
                : status == AttendanceRequestStatus.AlredyOpened ? Resources.AttendanceAlreadyOpen
                : status == AttendanceRequestStatus.AlredyClosed ? Resources.AttendanceAlreadyClose
                : Resources.CouldnotSendAttendence;
            message = $"{name} {time}: {message}";
            // Only a fresh open or close is shown as a normal notification; the already-open,
            // already-closed and fallback cases are shown as errors. Both kinds stay up for
            // TimeOutTimeControl seconds, so a setting of 5 gives a five-second message.
            if (status == AttendanceRequestStatus.Opened || status == AttendanceRequestStatus.Closed)
                PluginContext.Operations.AddNotificationMessage(message, Resources.ProductName, TimeSpan.FromSeconds(Properties.Settings.Default.TimeOutTimeControl));
            else
                PluginContext.Operations.AddErrorMessage(message, Resources.ProductName, TimeSpan.FromSeconds(Properties.Settings.Default.TimeOutTimeControl));
        }

        public void FingerprintNotRecognizedNotification()
        {
            // Unlike the attendance messages, the not-recognised warning gets no timeout argument.
            if (Properties.Settings.Default.UseWpfNotifications)
                UiDispatcher.DispatcherCallback(() => new NotificationWPF(Resources.ProductName, Resources.NotRecognized, Resources.TryAgain).Show());
            else
                PluginContext.Operations.AddWarningMessage($"{Resources.NotRecognized}. {Resources.TryAgain}", Resources.ProductName);
        }

        public void Dispose()
        {
            PluginContext.Log.Info($"[{nameof(NotificationService)}] Disposed");
        }
    }
}
