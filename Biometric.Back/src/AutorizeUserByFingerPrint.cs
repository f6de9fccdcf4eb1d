/*
 * Shows the fingerprint login popup for a given user. The constructor stores the user and calls
 * Sync. Because Sync always returns true, the modal popup is always shown. Any exception during
 * construction is logged and swallowed. Dispose closes the popup.
 */
using Biometric.ApiClient.Models;
using Biometric.ApiClient;
using System;
using System.Windows.Forms;
using Resto.Data;

namespace Biometric.Back
{
    class AutorizeUserByFingerPrint : IDisposable
    {
        private int _zkDBHandle;

        private BiometricApiClient _apiClient;
        private Resto.Data.User user;

        private Employee _currentUser;
        private FingerprintModel _fingerUser;

        internal Biometric.Back.AutorizeUserByFingerPrintLogic.ABPFPopUp popUp;

        public AutorizeUserByFingerPrint(Resto.Data.User user)
        {
            try
            {
                this.user = user;
                var isSynced = Sync();
                if (isSynced)
                {
                    popUp = new Biometric.Back.AutorizeUserByFingerPrintLogic.ABPFPopUp();
                    // ShowDialog is modal, so the constructor does not return until the popup is
                    // closed.
                    popUp.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"Error in construction AutorizeUserByFingerPrint {ex}");
                return;
            }
        }

        public bool Sync()
        {
            // Sync returns true unconditionally, so the constructor never skips the popup.
            return true;
        }

        private void ZK_OnCapture(bool ActionResult, object ATemplate)
        {
        }

        public void Dispose()
        {
            popUp.Close();
        }
    }
}
