/*
 * Asks for the views of all attendances, with no filter.
 */
using MediatR;
using System.Collections.Generic;

namespace Biometric.Application.Requests.Attendances.Request.GetAttendanceList
{
    public class GetAttendanceListRequest : IRequest<IReadOnlyList<AttendanceView>> { }
}
