namespace Biometric.Application.Interfaces
{
    /// <summary>
    /// Switches the main window between the application's states (icon, login, terminal group
    /// selection, main screens).
    /// </summary>
    public interface IApplicationStateManager
    {
        Task ChangeState(ApplicationState state);
    }
}
