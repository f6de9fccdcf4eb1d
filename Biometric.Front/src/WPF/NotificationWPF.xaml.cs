/*
 * A window that shows a title, a message and an extra line on an orange-red background. It closes
 * itself after a countdown driven by a one-second DispatcherTimer on the application dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Resto.Front.Api;

namespace Biometric.Front.WPF
{
    /// <summary>
    /// Логика взаимодействия для NotificationWPF.xaml
    /// </summary>
    public partial class NotificationWPF : Window
    {
        private DispatcherTimer _dispatcherTimer;
        public NotificationWPF(string title, string message, string additionalMessage)
        {
            {
                PluginContext.Log.Info($"[TimeControlNotificationWPF] Initializing WPF");
                InitializeComponent();
                Title.Content = title;
                Message.Text = message;
                AdditionalMessage.Content = additionalMessage;
                MainBorder.Background = new SolidColorBrush(Colors.OrangeRed);
                TimeSpan time = TimeSpan.FromSeconds(10);
                // The tick lambda reads the _dispatcherTimer field to stop it, and ticks run on
                // Application.Current's dispatcher.
                _dispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal,
                    (a, c) =>
                    {
                        // time starts at 10 s and drops by 1 s per tick, so it reaches zero after
                        // the tenth tick. The window closes on the eleventh tick, about 11 seconds
                        // after the timer starts.
                        if (time == TimeSpan.Zero)
                        {
                            _dispatcherTimer.Stop();
                            Close();
                            PluginContext.Log.Info($"[TimeControlNotificationWPF] WPF closed");
                        }

                        time = time.Add(TimeSpan.FromSeconds(-1));
                    }, Application.Current.Dispatcher);
            }
            _dispatcherTimer.Start();
        }
    }
}
