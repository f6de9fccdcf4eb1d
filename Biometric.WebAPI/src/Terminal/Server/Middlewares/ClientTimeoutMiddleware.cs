/*
 * Races the rest of the pipeline against a 30-second delay and writes a JSON 500 timeout body when
 * the delay wins while cts is not cancelled.
 */
using System.Net;

namespace Biometric.WebAPI.Terminal.Server.Middlewares;
internal class ClientTimeoutMiddleware: IMiddleware
{
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {        
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);
        cts.CancelAfter(RequestTimeout);
        try
        {                        
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token);
            timeoutCts.CancelAfter(RequestTimeout);

            var nextRequestTask = next(context);
            var timeoutTask = Task.Delay(RequestTimeout, timeoutCts.Token);
            var completedTask = await Task.WhenAny(nextRequestTask, timeoutTask);
            
            // When the delay wins, nextRequestTask keeps running without being awaited and this
            // middleware returns after writing the timeout body.
            if (completedTask == timeoutTask && !cts.IsCancellationRequested)
            {
                context.Response.StatusCode = 500;
                context.Response.ContentType = "application/json";

                var errorResponse = new
                {
                    error = "Request timeout",
                    message = "Server did not respond within 30 seconds",
                    timestamp = DateTime.UtcNow
                };

                await context.Response.WriteAsJsonAsync(errorResponse);
                return;
            }
            await nextRequestTask;
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // OperationCanceledException becomes 408 only when cts is cancelled, which happens on
            // client abort or after 30 s; any other exception goes on to the exception handler.
            context.Response.StatusCode = (int)HttpStatusCode.RequestTimeout;
        }
    }
}
