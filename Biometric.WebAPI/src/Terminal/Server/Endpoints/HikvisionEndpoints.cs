/*
 * Maps one POST route that passes the raw request body, unparsed, to the mediator as a command.
 */
using Biometric.WebAPI.Requests.ProcessHikvisionRequest;
using Microsoft.AspNetCore.Routing;

namespace Biometric.WebAPI.Terminal.Server.Endpoints;
public static class HikvisionEndpoints
{
    public static IEndpointRouteBuilder MapHikvisonEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/hikvision/", HandleAsync);
        return app;
    }

    private static async Task<IResult>  HandleAsync(HttpContext context,
        IMediator mediator,
        CancellationToken cancellation)
    {
        var body = await context.Request.ReadBodyAsStringAsync(cancellation);

        var request = new ProcessHikvisionRequestCommand { RequestBody = body };
        // Any result of Send is discarded: the caller gets 200 once it completes, and a thrown
        // exception goes to the host's exception handler.
        await mediator.Send(request);
        return Results.Ok();
    }
}
