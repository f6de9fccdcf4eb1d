/*
 * Attendance list filter: opened, closed or all. Opened is zero, so it is the default.
 */
namespace Biometric.Application.UI.ViewModel.Attendances
{
    public enum FilterType
    {
        Opened = 0,
        Closed = 1,
        All = 2
    }
}
