using Biometric.Core.Enums;
using Biometric.Core.Models;
using MediatR;

namespace Biometric.Application.Notifications
{
    /// <summary>
    /// A controller was added, changed, started, stopped or removed.
    /// </summary>
    public class ControllerChangedNotification : INotification
    {
        public ModelChangedEventType EventType { get; set; }
        public Controller Controller { get; set; } = null!;
    }
}
