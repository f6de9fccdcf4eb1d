/*
 * Shows a small message window in the bottom-right corner of the screen's work area, and closes it
 * after 15 seconds or when its close button is pressed; any error while building the window is
 * logged rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Biometric.Back.Notification
{
    /// <summary>
    /// "Notification" window code-behind.
    /// </summary>
    public partial class Notification : Window
    {
        //таймер автоматического закрытия уведомления
        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Конструктор предупреждения
        /// </summary>
        /// <param name="message">Сообщение</param>
        public Notification(string message)
        {
            try
            {
                InitializeComponent();

                // This must come after InitializeComponent, because Width and Height come from the
                // XAML; WorkArea leaves out the taskbar, so the window sits just above it.
                System.Windows.Point ptWorkAreaBottomRight = SystemParameters.WorkArea.BottomRight;
                Left = ptWorkAreaBottomRight.X - Width;
                Top = ptWorkAreaBottomRight.Y - Height;
                OpenClose.Text = message;

                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 15);
                dispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[Notification] Error: {ex}");
            }
        }

        //срабатывание таймера - окно закрывается
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the repeating timer from ticking again on a window that is
            // already closed.
            dispatcherTimer.Stop();
            Close();
        }

        //обработка нажатия кнопки закрытия
        private void Close_Btn(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
