/*
 * Maps each module and access mode pair to the right code that is checked against an employee's
 * roles; an unmapped pair is an error rather than a default.
 */
using Biometric.Core.Exceptions;

namespace Biometric.Core.Authorization;

public static class AccessRightsRequestData
{
    /// <summary>
    /// Callers build a new AccessRequestSource for each lookup, so a hit depends on that type
    /// comparing and hashing by Module and AccessMode. AppExit has only a Read entry, so AppExit
    /// with Write has no right code.
    /// </summary>
    private static readonly Dictionary<AccessRequestSource, string> _accessRights = new()
    {
        { new AccessRequestSource{ Module = AccessModule.Settings, AccessMode = AccessMode.Read }, "BIO_POS_ORG_SETTINGS_VIEW" },
        { new AccessRequestSource{ Module = AccessModule.Settings, AccessMode = AccessMode.Write }, "BIO_POS_ORG_SETTINGS_EDIT" },
        
        { new AccessRequestSource{ Module = AccessModule.Controllers, AccessMode = AccessMode.Read }, "BIO_POS_CONTROLLER_VIEW" },
        { new AccessRequestSource{ Module = AccessModule.Controllers, AccessMode = AccessMode.Write }, "BIO_POS_CONTROLLER_EDIT" },
        
        { new AccessRequestSource{ Module = AccessModule.Employees, AccessMode = AccessMode.Read }, "BIO_POS_EMPLOYEE_VIEW" },
        { new AccessRequestSource{ Module = AccessModule.Employees, AccessMode = AccessMode.Write }, "BIO_POS_EMPLOYEE_EDIT" },
        
        { new AccessRequestSource{ Module = AccessModule.Attendances, AccessMode = AccessMode.Read }, "BIO_POS_ATTENDANCE_VIEW" },
        { new AccessRequestSource{ Module = AccessModule.Attendances, AccessMode = AccessMode.Write }, "BIO_POS_ATTENDANCE_EDIT" },
        
        { new AccessRequestSource{ Module = AccessModule.AppExit, AccessMode = AccessMode.Read }, "BIO_POS_APPLICATION_SHUTDOWN" },
    };

    public static string GetAccessRight(AccessRequestSource accessRequestSource)
    {
        // Unknown pairs throw BiometricException naming the module and mode, so callers never get
        // null or an empty code back.
        if (!_accessRights.ContainsKey(accessRequestSource))
            throw new BiometricException($"Failed to get access right for module {accessRequestSource.Module} with mode {accessRequestSource.AccessMode}");

        return _accessRights[accessRequestSource];
    }
}
