using Biometric.Core.Models;
using MediatR;

namespace Biometric.Application.Notifications
{
    /// <summary>
    /// A sensor in registration mode took a fingerprint template.
    /// </summary>
    public class FingerprintTemplateRecivedNotification : INotification
    {
        public FingerprintTemplate Template { get; set; } = null!;
    }
}
