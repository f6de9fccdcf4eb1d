/*
 * Shows a timed notice about an attendance request. The status picks a message and background
 * colour, and the title and time are shown as given. A one-second DispatcherTimer counts down from
 * the TimeOutTimeControl setting and then closes the window.
 */
using Biometric.Front.Services;
using Resto.Front.Api;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Biometric.Front.Properties;

namespace Biometric.Front.WPF
{
    public partial class TimeControlNotificationWPF : Window
    {
        private readonly DispatcherTimer _dispatcherTimer;
        public TimeControlNotificationWPF(
            string title,
            string notificationTime,
            AttendanceRequestStatus status
            )
        {
            PluginContext.Log.Info("[TimeControlNotificationWPF] Initializing WPF");
            InitializeComponent();
            var color = Colors.White;
            // Opened is green and Closed red; every other listed status is white, and the three
            // failure statuses share one message. An unlisted status leaves Message unchanged on
            // white.
            switch (status)
            {
                case AttendanceRequestStatus.Opened:
                    Message.Text = Properties.Resources.AttendanceOpen;
                    color = Colors.LimeGreen;
                    break;
                case AttendanceRequestStatus.Closed:
                    Message.Text = Properties.Resources.AttendanceClose;
                    color = Colors.Red;
                    break;
                case AttendanceRequestStatus.AlredyOpened:
                    Message.Text = Properties.Resources.AttendanceAlreadyOpen;
                    color = Colors.White;
                    break;
                case AttendanceRequestStatus.AlredyClosed:
                    Message.Text = Properties.Resources.AttendanceAlreadyClose;
                    color = Colors.White;
                    break;
                case AttendanceRequestStatus.NotOpened:
                    Message.Text = Properties.Resources.CouldnotSendAttendence;
                    color = Colors.White;
                    break;
                case AttendanceRequestStatus.NotClosed:
                    Message.Text = Properties.Resources.CouldnotSendAttendence;
                    color = Colors.White;
                    break;
                case AttendanceRequestStatus.UnknownError:
                    Message.Text = Properties.Resources.CouldnotSendAttendence;
                    color = Colors.White;
                    break;
            }
            Title.Content = title;
            Time.Content = notificationTime;
            AdditionalMessage.Content = Properties.Resources.Scan;
            MainBorder.Background = new SolidColorBrush(color);
            TimeSpan currenttime = TimeSpan.FromSeconds(Properties.Settings.Default.TimeOutTimeControl);
            // The timer ticks on the application dispatcher, so the lambda can update controls and
            // call Close directly.
            _dispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal,
                (sender, args) =>
                {
                    // The "ss" format shows only the seconds part of the remaining time, so 65
                    // seconds displays as 05.
                    AdditionalMessage.Content = Properties.Resources.Scan + " " + currenttime.ToString(@"ss");

                    // With a setting of 5, the ticks show 05, 04, 03, 02, 01, 00. The sixth tick,
                    // about six seconds after start, finds zero, stops the timer and closes the
                    // window.
                    if (currenttime == TimeSpan.Zero)
                    {
                        _dispatcherTimer.Stop();
                        Close();
                        PluginContext.Log.Info("[TimeControlNotificationWPF] WPF closed");
                    }
                    currenttime = currenttime.Add(TimeSpan.FromSeconds(-1));
                }, Application.Current.Dispatcher);
            _dispatcherTimer.Start();
        }
    }
}
