using System.Windows.Controls;

namespace Biometric.Application.UI.View;

/// <summary>
/// Çalışan parmak izi kayıt UI'ı.
/// Parmak seçimi ve vücut grafiği gösterimi.
/// </summary>
public partial class FingerprintRegistrationView : UserControl
{
    /// <summary>
    /// Finger0 to Finger4 sit under LeftArm and Finger5 to Finger9 under RightArm.
    /// </summary>
    public FingerprintRegistrationView()
    {
        // The ten finger radio buttons exist only after this call.
        InitializeComponent();
    }
}
