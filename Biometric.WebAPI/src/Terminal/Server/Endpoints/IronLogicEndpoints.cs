/*
 * Maps one POST route that passes the raw request body, as a string, to a mediator command and
 * returns the handler's result as JSON.
 */
using Biometric.WebAPI.Requests.ProcessIronLogicRequest;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;

namespace Biometric.WebAPI.Terminal.Server.Endpoints;
public static class IronLogicEndpoints
{
	public static IEndpointRouteBuilder MapIronLogicEndpoints(this IEndpointRouteBuilder app)
	{
		app.MapPost("/api/ironlogic/", HandleAsync);
		return app;
	}
    public static async Task<IResult>  HandleAsync(HttpContext context,
        IMediator mediator,
        CancellationToken cancellation)
    {
        var body = await context.Request.ReadBodyAsStringAsync(cancellation);
        var command = new ProcessIronLogicRequestCommand { RequestBody = body };
        var response = await mediator.Send(command, cancellation);
        // A null Result throws at GetType, before any response is written.
        var json = JsonConvert.SerializeObject(response.Result, response.Result.GetType(), new JsonSerializerSettings());
        // The JSON is already a string, so it goes out as text with a JSON content type and is not
        // encoded a second time.
        return Results.Text(json, contentType: "application/json; charset=utf-8");
    }
}
