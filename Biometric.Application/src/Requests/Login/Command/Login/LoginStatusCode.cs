/*
 * Outcomes a login can report: success, specific or combined credential failures, missing
 * settings, connection errors, or an unknown failure.
 */
using Biometric.Core.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Requests.Login.Command.Login
{
    public enum LoginStatusCode
    {
        Succsess,
        WrongLogin,
        WrongPassword,
        WrongLoginOrPassword,
        SettingsNotFound,
        ConnectionError,
        UnknownError
    }
}
