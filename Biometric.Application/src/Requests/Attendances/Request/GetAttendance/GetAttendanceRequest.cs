/*
 * Asks for one attendance view by id; the internal setter limits who may set it.
 */
using MediatR;

namespace Biometric.Application.Requests.Attendances.Request.GetAttendance
{
    public class GetAttendanceRequest : IRequest<AttendanceView>
    {
        public int AttendanceInternalId { get; internal set; }
    }
}
