using System.Windows.Controls;

namespace Biometric.Application.UI.View;

/// <summary>
/// Çalışan yüz kayıt ekranı.
/// </summary>
public partial class FaceRegistrationView : UserControl
{
    /// <summary>
    /// Overlay and FaceButtonIcon fields stay null until this call loads the markup.
    /// </summary>
    public FaceRegistrationView() => InitializeComponent();
}
