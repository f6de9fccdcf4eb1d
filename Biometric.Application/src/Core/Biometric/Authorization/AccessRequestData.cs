/*
 * Maps each pair of module and access mode to a permission code string, and offers a lookup that
 * throws when a pair has no entry. The table is static and read-only, and holds Read and Write
 * entries for Settings, Controllers, Employees and Attendances. The enums below define the
 * modules, modes, results and request statuses that the access types use.
 */
using Biometric.Application.Core.Exceptions;

namespace Biometric.Application.Core.Biometric.Authorization
{
    public static class AccessRightsRequestData
    {
        /// <summary>
        /// ContainsKey is checked before indexing, so a missing pair raises a BiometricException
        /// that names the module and mode instead of a KeyNotFoundException. For example, Employees
        /// with Write returns BIO_POS_EMPLOYEE_EDIT.
        /// </summary>
        internal static string GetAccessRight(AccessRequestSource accessRequestSource)
        {
            if (!_accessRights.ContainsKey(accessRequestSource))
            {
                throw new BiometricException($"Failed to get access right for module {accessRequestSource.Module} with mode {accessRequestSource.AccessMode}");
            }

            return _accessRights[accessRequestSource];
        }

        /// <summary>
        /// No entry uses AccessMode.Both, so a source with that mode finds no match here; matching
        /// relies on how AccessRequestSource compares as a key.
        /// </summary>
        private static readonly Dictionary<AccessRequestSource, string> _accessRights = new()
        {
            // ==========SETTINGS==========
            {new AccessRequestSource(){ Module = AccessModule.Settings, AccessMode = AccessMode.Read}, "BIO_POS_ORG_SETTINGS_VIEW" },
            {new AccessRequestSource(){ Module = AccessModule.Settings, AccessMode = AccessMode.Write}, "BIO_POS_ORG_SETTINGS_EDIT" },

            // ==========CONTROLLERS==========
            {new AccessRequestSource(){ Module = AccessModule.Controllers, AccessMode = AccessMode.Read}, "BIO_POS_CONTROLLER_VIEW" },
            {new AccessRequestSource(){ Module = AccessModule.Controllers, AccessMode = AccessMode.Write}, "BIO_POS_CONTROLLER_EDIT" },

            // ==========EMPLOYEES==========
            {new AccessRequestSource(){ Module = AccessModule.Employees, AccessMode = AccessMode.Read}, "BIO_POS_EMPLOYEE_VIEW" },
            {new AccessRequestSource(){ Module = AccessModule.Employees, AccessMode = AccessMode.Write}, "BIO_POS_EMPLOYEE_EDIT" },

            // ==========ATTENDANCES==========
            {new AccessRequestSource(){ Module = AccessModule.Attendances, AccessMode = AccessMode.Read}, "BIO_POS_ATTENDANCE_VIEW" },
            {new AccessRequestSource(){ Module = AccessModule.Attendances, AccessMode = AccessMode.Write}, "BIO_POS_ATTENDANCE_EDIT" },
        };
    }

    public enum AccessEventResult
    {
        Denied = 0,

        Granted = 1,
    }

    public enum AccessMode
    {
        Read = 0,
        Write = 1,
        Both = 2,
    }

    public enum AccessModule
    {
        Settings = 0,
        Controllers = 1,
        Employees = 2,
        Attendances = 3,
    }

    public enum AccessRequestStatus
    { 
        /// <summary>
        /// This is the first member, so a default AccessRequestStatus value is InPorgress.
        /// </summary>
        InPorgress,
        Completed,
    }
}
