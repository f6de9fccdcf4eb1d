/*
 * Registers two POST routes for mobile clients: a ping that answers 200 with "OK", and an event
 * route. The event route binds the JSON body to MobileAttendanceRequest and copies it into a
 * ProcessMobileRequestCommand. It sends that command through MediatR and turns the handler's
 * IsError flag into a 400 or 200 response, with the handler's Result as the body.
 */
using Biometric.WebAPI.Requests.ProcessMobileRequest;
using Biometric.WebAPI.Terminal.Server.Contracts.Mobile;
using MediatR;

namespace Biometric.WebAPI.Terminal.Server.Endpoints;

public static class MobileEndpoints
{
    public static IEndpointRouteBuilder MapMobileEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/mobile/ping", HandlePingAsync);
        app.MapPost("/api/mobile/processevent", HandleProcessEventAsync);
        return app;
    }

    private static Task<IResult> HandlePingAsync()
        => Task.FromResult(Results.Ok("OK") as IResult);

    private static async Task<IResult> HandleProcessEventAsync(MobileAttendanceRequest? data,
        IMediator mediator,
        CancellationToken cancellation)
    {
        // A null body or a null attendance object gets 400 with a parse-failure message before any
        // handler runs.
        if (data?.Attendance == null)
            return Results.BadRequest("Не удалось распарсить запрос");

        var command = new ProcessMobileRequestCommand()
        {
            Pmid = data.Pmid,
            Id = data.Attendance.Id,
            EmployeeId = data.Attendance.EmployeeId,
            RoleId = data.Attendance.RoleId,
            TerminalGroupId = data.Attendance.TerminalGroupId,
            IsSentToTerminal = data.Attendance.IsSentToTerminal,
            OpenedAt = data.Attendance.OpenedAt,
            ClosedAt = data.Attendance.ClosedAt
        };

        // Forwarding the request's cancellation token lets the handler stop if the client aborts.
        var result = await mediator.Send(command, cancellation);

        if (result.IsError)
            return Results.BadRequest(result.Result);

        return Results.Ok(result.Result);
    }
}
