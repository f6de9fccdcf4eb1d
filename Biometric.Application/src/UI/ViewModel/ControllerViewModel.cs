/*
 * Filter enums for controller views: one selects controllers by model, the other selects which
 * group of controller settings applies.
 */
using Biometric.Application.Interfaces;
using Biometric.Application.Models;
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Application.Requests.Licenses.Request;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.UI.ViewModel
{
    public enum ControllerModelFilterType
    {
        ZK,
        Hikvision,
        Ironlogic,
    }
    public enum ControllerSettingsFilterType
    {
        Common,
        Additional,
        AccessControl
    }
}
