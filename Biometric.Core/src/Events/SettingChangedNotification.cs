using Biometric.Core.Models;
using MediatR;

namespace Biometric.Core.Events;

/// <summary>
/// Published when a stored setting takes a new value.
/// </summary>
public class SettingChangedNotification : INotification
{
    public required Setting Setting { get; init; }
}
