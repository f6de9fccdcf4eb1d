/*
 * Sends every POST under /api/terminal/, at any path depth, to a handler that answers 501 Not
 * Implemented.
 */
namespace Biometric.WebAPI.Terminal.Server.Endpoints;

public static class TerminalEndpoints
{
    public static IEndpointRouteBuilder MapTerminalEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/terminal/{**path}", HandleAsync);
        return app;
    }

    private static Task<IResult> HandleAsync()
        => Task.FromResult(Results.StatusCode(501) as IResult);
}
