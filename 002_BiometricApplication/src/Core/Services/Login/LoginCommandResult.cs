using Biometric.Application.Core.Biometric.Models;

namespace Biometric.Application.Core.Services.Login;

internal class LoginCommandResult : CommandResult
{
    public required LoginStatusCode Status { get; set; }
}
