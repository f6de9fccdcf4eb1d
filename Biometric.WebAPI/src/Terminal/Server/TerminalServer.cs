/*
 * Serves device requests with HttpListener on a background accept loop: each body is read as text,
 * passed to IRequestRouter, and the returned string is written back. StartAsync stops any earlier
 * listener and swaps in a new CancellationTokenSource before binding the port, then starts Listen
 * on the thread pool without awaiting it. Each accepted context is handled on its own task, and a
 * 20-slot semaphore limits how many run HandleRequestAsync at once.
 */
using Biometric.WebAPI.Requests.ProcessHikvisionRequest;
using Biometric.WebAPI.Requests.ProcessIronLogicRequest;
using Biometric.WebAPI.Requests.ProcessMobileRequest;
using Biometric.WebAPI.Terminal.Server.Contracts.Mobile;
using System.Net;
using System.Text.Json;

namespace Biometric.WebAPI.Terminal.Server;
public class TerminalServer : ITerminalServer
{
    private readonly ILogger<TerminalServer> _logger;
    
    private readonly IRequestRouter _router;
    private readonly SemaphoreSlim _semaphore;

    private HttpListener? _server;
    private CancellationTokenSource _cancelTokenSource;

    public bool IsRunning { get; private set; }
    public int CurrentPort {get; private set; }

    public TerminalServer(
        ILogger<TerminalServer> logger,        
        IRequestRouter router)
    {
        _cancelTokenSource = new();
        _logger = logger;
        _router = router;
        _semaphore = new SemaphoreSlim(20);
    }

    public Task StartAsync(int port, CancellationToken cancellation = default)
    {
        if (_server != null && _server.IsListening)
        {
            // Cancel the old loop's token, stop the listener so it stops accepting, then create a
            // new source for the next loop; Listen captures the token when it starts.
            _cancelTokenSource.Cancel();
            _server.Stop();
            _cancelTokenSource = new();
        }

        var prefix = "*";
        try
        {
            _server = new HttpListener();
            // The + wildcard binds every host name on the port, which on Windows needs a URL
            // reservation unless the process runs as administrator.
            _server.Prefixes.Add($"http://+:{port}/");

            prefix = _server.Prefixes.FirstOrDefault() ?? "no prefix specified";
            _server.Start();
            IsRunning = true;
            CurrentPort = port;
        }
        catch (HttpListenerException hlex)
        {
            // A bind failure is logged with the current Windows account and a suggested
            // reservation command, and StartAsync still completes normally with IsRunning false.
            IsRunning = false;
            _logger.LogError(hlex, "Error occured while trying to start listener: ");
            var currentUser = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            _logger.LogError($"Failed to start server on {prefix}. Try running the \"netsh http add urlacl url={prefix} user={currentUser}\"command in cmd as an administrator.");
            return Task.CompletedTask;
        }
        // Not awaited: StartAsync returns once the listener is bound, and the loop keeps running
        // until its token is cancelled.
        var _ = Task.Run(() => Listen(_cancelTokenSource.Token));
        _logger.LogInformation("Controller listener server start on " + prefix);

        return Task.CompletedTask;
    }

    private async Task Listen(CancellationToken token)
    {
        while (!token.IsCancellationRequested && _server != null)
        {
            try
            {
                var context = await _server.GetContextAsync();
                // Each context runs on its own task so the loop can go straight back to
                // GetContextAsync; the semaphore, not the loop, caps concurrent handling at 20.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await _semaphore.WaitAsync();
                        await HandleRequestAsync(context, token);
                    }
                    catch (HttpListenerException ex)
                    {
                        _logger.LogError(ex, "Error on handling request:");
                    }
                    finally { _semaphore.Release(); }                    
                });
            }
            catch (Exception ex)
            {
                // Accept failures are logged and the loop tries again until the token is cancelled
                // or _server is null.
                _logger.LogError(ex, "Failed to get http context");
            }
        }
    }

    private async Task HandleRequestAsync(HttpListenerContext context, CancellationToken cancellation)
    {
        // Defaults to 400, so a request with no RawUrl gets an empty 400 response.
        HttpStatusCode statusCode = HttpStatusCode.BadRequest;
        string response = string.Empty;
        try
        {
            _logger.LogInformation($"Request Url: {context.Request.Url}");
            _logger.LogTrace($"Request RawUrl: {context.Request.RawUrl}");
            _logger.LogTrace($"Request UserHostName: {context.Request.UserHostName}");
            _logger.LogTrace($"Request ContentType: {context.Request.ContentType}");

            if (context.Request.RawUrl != null)
            {
                // RequestRouter matches its prefixes against this lowercased path, which still
                // includes any query string.
                var route = context.Request.RawUrl.ToLower();
                var reader = new StreamReader(context.Request.InputStream);
                var requestBody = await reader.ReadToEndAsync();
                _logger.LogDebug($"Request body: {requestBody}");
                response = await _router.Handle(route, requestBody);
                statusCode = HttpStatusCode.OK;
                _logger.LogInformation($"Response status code: {statusCode}");
            }
        }
        catch (Exception ex)
        {
            statusCode = HttpStatusCode.BadRequest;
            response = ex.Message;
            _logger.LogError(ex, "Error on processing request:");
        }
        finally
        {
            if (context != null)
            {
                // Runs for every outcome: headers are reset, the body is sent with an explicit
                // length instead of chunked, and Close ends the response.
                context.Response.Headers.Clear();
                context.Response.SendChunked = false;
                context.Response.StatusCode = (int)statusCode;
                context.Response.Headers.Add("Server", "GET ID");
                context.Response.Headers.Add("Date", DateTimeOffset.Now.ToString());
                if (response != null)
                {
                    // Content-Length uses the UTF-8 byte count, which for non-ASCII text is larger
                    // than the character count.
                    var responseBytes = System.Text.Encoding.UTF8.GetBytes(response);
                    context.Response.ContentLength64 = responseBytes.Length;
                    context.Response.OutputStream.Write(responseBytes);
                }
                context.Response.Close();
            }
        }
    }
}
