/*
 * Holds a limiter slot for the whole downstream call and answers 503 with Retry-After 5 when none
 * is granted within the wait.
 */
namespace Biometric.WebAPI.Terminal.Server.Middlewares;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

internal class RequestLimiterMiddleware : IMiddleware
{
	private readonly RequestLimiter _limiter;

	public RequestLimiterMiddleware(RequestLimiter limiter) => _limiter = limiter;

	public async Task InvokeAsync(HttpContext context, RequestDelegate next)
	{
		// Disposing the slot when the method ends releases it only after next has finished.
		using var slot = await _limiter.AcquireAsync(context.RequestAborted);
		if (slot == null)
		{
			context.Response.StatusCode = 503;
			context.Response.Headers["Retry-After"] = "5";
			await context.Response.WriteAsJsonAsync(new { error = "Server busy, retry later" });
			return;
		}
		await next(context);
	}
}
