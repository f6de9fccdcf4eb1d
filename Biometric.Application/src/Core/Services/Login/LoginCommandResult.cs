/*
 * Login command result: the base success flag and message plus a LoginStatusCode.
 */
using Biometric.Application.Core.Biometric.Models;

namespace Biometric.Application.Requests.Login.Command.Login;

public class LoginCommandResult : CommandResult
{
    public required LoginStatusCode Status { get; set; }
}
