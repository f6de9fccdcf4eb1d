using BeOpen.Front.UI;
using System;
using System.Threading.Tasks;


namespace Biometric.Back.Notification
{
    /// <summary>
    /// Сервис для вывода уведомлений
    /// </summary>
    public class NotificationService : IDisposable
    {
        public NotificationService()
        {
            NLogger.Log.Info("[NotificationService] Started");
        }

        /// <summary>
        /// Показать уведомление
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void Notify(string message)
        {
            // Task.Run keeps the caller from waiting, and ShowDialog inside the dispatcher call
            // blocks only that callback until the window closes.
            Task.Run(() =>
            {
                //Окно WPF создаётся в потоке диспетчера UI
                UiDispatcher.DispatcherCallback(() =>
                {
                    Notification notification = new Notification(message)
                    {
                        AllowsTransparency = true
                    };

                    //Поверх всех окон, без владельца
                    notification.Topmost = true;
                    // No owner, so the notice does not depend on any open window and is not hidden
                    // when one is minimized.
                    notification.Owner = null;
                    notification.ShowDialog();
                });
            });
        }

        public void Dispose()
        {
            NLogger.Log.Info("[NotificationService] Disposed");
        }
    }
}
