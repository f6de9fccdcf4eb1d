using System.Windows.Forms;

namespace Biometric.Back.AutorizeUserByFingerPrintLogic
{
    /// <summary>
    /// The pop-up of the sign-in by fingerprint.
    /// </summary>
    public class ABPFPopUp : Form
    {
        public ABPFPopUp()
        {
            Text = Properties.Resources.FingerPressText;
        }
    }
}
