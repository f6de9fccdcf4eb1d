/*
 * Passes a login attempt from the view to the login service. It logs the login name at debug level
 * first and returns the service's result unchanged.
 */
using Biometric.Application.Core.Services.Login;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.UI.Model
{
    public sealed class LoginModel
    {
        private readonly ILogger<LoginModel> _logger;
        private readonly LoginService _loginService;

        public LoginModel(ILogger<LoginModel> logger,
            LoginService loginService)
        {
            _logger = logger;
            _loginService = loginService;
        }

        internal async Task<LoginCommandResult> TryLoginUser(string login, string password)
        {
            // Only the login name goes to the log; the password is not written.
            _logger.LogDebug("Trying to login " + login);
            return await _loginService.TryLoginUser(login, password);
        }
    }
}
