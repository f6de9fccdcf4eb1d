/*
 * Pairs an AccessRequest with the AccessEventResult it received; the request cannot be replaced
 * once constructed.
 */
namespace Biometric.Core.Authorization;

public class AccessResponse
{
    public AccessRequest Request { get; private set; }

    public AccessEventResult Status { get; set; }

    public AccessResponse(AccessRequest request, AccessEventResult status)
    {
        Request = request;
        Status = status;
    }
}
