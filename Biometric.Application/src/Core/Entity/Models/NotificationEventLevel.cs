/*
 * Severity of a notification, from Information at zero up to Error at two.
 */
namespace Biometric.Application.Core.Entity.Models
{
    public enum NotificationEventLevel
    {
        Information = 0, 

        Warning = 1,

        Error = 2, 
    }
}
