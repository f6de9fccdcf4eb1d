/*
 * Asks for the views of all controller groups, including those marked deleted.
 */
using MediatR;
using System.Collections.Generic;

namespace Biometric.Application.Requests.ControllerGroups.Request.GetControllerGropList
{
    public class GetControllerGropListRequest : IRequest<IReadOnlyList<ControllerGroupView>> {}
}
