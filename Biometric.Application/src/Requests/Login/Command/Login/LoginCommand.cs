using MediatR;

namespace Biometric.Application.Requests.Login.Command.Login
{
    /// <summary>
    /// Logs the terminal in to the Biometric server with the operator's credentials.
    /// </summary>
    public class LoginCommand : IRequest<LoginCommandResult>
    {
        public string Login { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }
}
