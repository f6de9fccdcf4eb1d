/*
 * Outcome codes of a login attempt, from Succsess at zero to UnknownError at six.
 */
namespace Biometric.Application.Core.Services.Login
{
    public enum LoginStatusCode
    {
        Succsess = 0,
        WrongLogin = 1,
        WrongPassword = 2,
        WrongLoginOrPassword = 3,
        SettingsNotFound = 4,
        ConnectionError = 5,
        UnknownError = 6,
    }
}
