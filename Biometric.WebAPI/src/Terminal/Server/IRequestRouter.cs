/*
 * Contract that produces a string response from a route and a request body.
 */
namespace Biometric.WebAPI.Terminal.Server;

public interface IRequestRouter
{
    Task<string> Handle(string route, string body);
}
