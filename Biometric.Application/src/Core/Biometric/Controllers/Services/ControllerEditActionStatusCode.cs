/*
 * Result codes for a controller edit, with Succsess at zero. ZKControllerEditor returns Succsess,
 * WrongTitle, ServerConnectionError, ServerError or UnknownError.
 */
namespace Biometric.Application.Core.Biometric.Controllers.Services
{
    public enum ControllerEditActionStatusCode
    {
        Succsess = 0,
        WrongTitle = 1,
        WrongLogin = 2,
        WrongPassword = 3,
        WrongAddress = 4,
        WrongApiPort = 5,
        WrongWebPort = 6,
        ControllerConnectionError = 7,
        ControllerAlredyExist = 8,
        SomeControllerAlredyStarted = 9,
        ServerConnectionError = 10,
        ServerError = 11,
        UnknownError = 12,
    }
}
