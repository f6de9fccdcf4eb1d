/*
 * Models one access check: an AccessRequest gets a new Guid and starts as InPorgress when built,
 * and an AccessResponse pairs that request with a Denied or Granted result.
 */
namespace Biometric.Application.Core.Biometric.Authorization
{
    public class AccessRequest
    {
        public Guid Id { get; private set; }
        public AccessRequestSource Source { get; set; }
        public AccessRequestStatus Status { get; set; }

        public AccessRequest(AccessRequestSource source)
        {
            Source = source;
            Id = Guid.NewGuid();
            // Status has a public setter, so moving a request to Completed is up to callers.
            Status = AccessRequestStatus.InPorgress;
        }
    }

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
}
