/*
 * Names the application's states, declared in order from Icon through login to MainWindow.
 */
namespace Biometric.Application.Interfaces
{
    public enum ApplicationState
    {
        Icon,
        NotLogedInYet,
        LoginCompleted,
        TerminalGroupSelected,
        MainWindow
    }
}
