/*
 * Request for access to a module and mode, given a fresh Guid Id and starting in the InPorgress
 * status.
 */
namespace Biometric.Core.Authorization;

public class AccessRequest
{
    public Guid Id { get; private set; }

    public AccessRequestSource Source { get; set; }

    public AccessRequestStatus Status { get; set; }

    public AccessRequest(AccessRequestSource source)
    {
        Source = source;
        Id = Guid.NewGuid();
        Status = AccessRequestStatus.InPorgress;
    }
}
