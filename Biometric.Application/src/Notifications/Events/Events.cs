using Biometric.Application.Notifications.Events.Common;
using MediatR;

namespace Biometric.Application.Notifications.Events
{
    /// <summary>An employee authorised at the terminal changed a setting.</summary>
    public record SettingEditEvent(int EmployeeId, string Name, string OldValue, string NewValue) : INotification;

    /// <summary>An employee authorised at the terminal changed a controller; the changes are in the logger.</summary>
    public record ControllerEditEvent(int EmployeeId, int ControllerExternalId, ChangeLogger Changes) : INotification;

    /// <summary>A fingerprint scan was not recognised: its best score and the template it looked like.</summary>
    public record FingerprintRecognitionError(int ControllerExternalId, int Score, int ReturnedFingerprint) : INotification;

    /// <summary>An event of the controller could not be processed.</summary>
    public record ControllerEventProcessError(int ControllerExternalId, string Message) : INotification;
}

namespace Biometric.Application.Notifications.Events.Common
{
    /// <summary>
    /// Collects the values an edit changed, each with its old and new value; unchanged ones are left out.
    /// </summary>
    public class ChangeLogger
    {
        public List<(string Name, object? OldValue, object? NewValue)> Changes { get; } = [];

        public void Log(string name, object? oldValue, object? newValue)
        {
            if (!Equals(oldValue, newValue))
                Changes.Add((name, oldValue, newValue));
        }
    }
}
