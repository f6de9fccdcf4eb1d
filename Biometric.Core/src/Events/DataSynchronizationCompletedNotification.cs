using MediatR;

namespace Biometric.Core;

/// <summary>
/// Published when the organisation's data has been downloaded from the server into the local store.
/// </summary>
public class DataSynchronizationCompletedNotification : INotification
{
}
