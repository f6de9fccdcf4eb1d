/*
 * Turns a login command into a call to LoginService, with no other logic.
 */
using Biometric.Application.Core.Services.Login;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Application.Requests.Login.Command.Login
{
    public class LoginCommandHandler : IRequestHandler<LoginCommand, LoginCommandResult>
    {
        private readonly LoginService _loginService;

        public LoginCommandHandler(LoginService loginService)
        {
            _loginService = loginService;
        }

        /// <summary>
        /// The login and password pass through unchanged, and the service's task is returned as the
        /// result.
        /// </summary>
        public Task<LoginCommandResult> Handle(LoginCommand request, CancellationToken cancellationToken)
            => _loginService.TryLoginUser(request.Login, request.Password);
    }
}
