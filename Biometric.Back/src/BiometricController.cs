/*
 * Wraps a WinForms UserControl so that a background task can be started on it when the tab loads
 * data.
 */
using System.Windows.Forms;
using Resto.BackApi.Core.BackgroundTask.Extensions;

namespace Biometric.Back
{
    public class BiometricController
    {
        private readonly UserControl UserControl;

        public BiometricController(UserControl userControl)
        {
            UserControl = userControl;
        }

        public void OnLoadData()
        {
            try
            {
                // The task body only disables UI cancellation for its context. Any exception
                // thrown while starting it is swallowed by the catch below.
                UserControl.StartBackgroundTask(context =>
                {
                    context.DisableUiCancellation();
                });

            }
            catch 
            {
                return;
            }
        }
    }
}
