/*
 * Internal filter choosing among common, system and mobile settings; without a modifier it is
 * internal to its assembly.
 */
using Biometric.Application.Interfaces;
using Biometric.Application.Requests.Settings.Request;
using Biometric.Application.UI.Notificators;
using Biometric.Core.Enums;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.UI.ViewModel.Settings
{
    enum SettingFilterType
    {
        Common,
        System,
        Mobile
    }
}
