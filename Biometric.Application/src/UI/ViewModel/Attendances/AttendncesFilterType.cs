/*
 * Filter choices for an attendance list: only opened ones, only closed ones, or all of them.
 */
using Biometric.Application.Requests.Attendances.Request;
using Biometric.Application.UI.Notificators;
using Biometric.Core.Enums;
using Microsoft.Extensions.Hosting;

namespace Biometric.Application.UI.ViewModel.Attendances
{
    public enum AttendncesFilterType
    {
        Opened,
        Closed,
        All
    }
}
