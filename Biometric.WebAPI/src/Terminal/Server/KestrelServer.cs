/*
 * Runs the device endpoints in a separate ASP.NET Core host that can be started, restarted on
 * another port and disposed at runtime. StartAsync holds a one-slot lock, stops any existing host,
 * builds a new one with BuildWebHost and stores it in _host only after it has started. The child
 * host reuses the application's IMediator and ILoggerFactory, so commands and logs go through the
 * parent's services. Its own pipeline adds exception mapping, HTTP logging, a per-request timeout
 * and a concurrency limiter before routing. DisposeAsync takes the same lock to stop the host.
 */
using Biometric.WebAPI.Terminal.Server.Middlewares;
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Biometric.WebAPI.Terminal.Server;
 internal class KestrelServer : ITerminalServer, IAsyncDisposable
{
    /// <summary>
    /// Null means stopped, and IsRunning is derived from it, so it is assigned only after a
    /// successful start.
    /// </summary>
    private IHost? _host;
    private readonly IServiceProvider _appServices;
    private readonly ILogger<KestrelServer> _logger;
    /// <summary>
    /// StartAsync and DisposeAsync both take this lock, so they never stop or replace _host at the
    /// same time.
    /// </summary>
    private readonly SemaphoreSlim _locker = new(1, 1);

    public bool IsRunning
    { 
        get => _host is not null;
    }
    public int CurrentPort {get; private set; }

    public KestrelServer(
        IServiceProvider appServices,
        ILogger<KestrelServer> logger)
    {
        _appServices = appServices;
        _logger = logger;
    }

    public async Task StartAsync(int port, CancellationToken cancellation = default)
    {
        await _locker.WaitAsync(cancellation);
        try
        {
            // Restart path: the old host is stopped and disposed before the new one is built, so
            // only one host is ever held.
            if(_host != null)
                await StopInternalAsync();
            var host = BuildWebHost(port);
            try
            {
                await host.StartAsync(cancellation);
            }
            catch
            {
                // A host that failed to start is disposed and never assigned, so the server stays
                // stopped and the error reaches the caller.
                host.Dispose();
                throw;
            }
            _host = host;
            CurrentPort = port;
            _logger.LogInformation("Server started on port {Port}", port);
        }
        finally
        {
            _locker.Release();
        }
    }

    private IHost BuildWebHost(int port)
    {
        var loggerFactory = _appServices.GetRequiredService<ILoggerFactory>();
        return Host.CreateDefaultBuilder()
           .ConfigureWebHostDefaults(web =>
           {
               web.ConfigureKestrel(o =>
               {
                   o.ListenAnyIP(port);
                   // These limits apply to this child host only; a client that takes more than 15
                   // s to send its headers is dropped.
                   o.Limits.MaxConcurrentConnections = 150;
                   o.Limits.MaxConcurrentUpgradedConnections = 150;
                   o.Limits.RequestHeadersTimeout = TimeSpan.FromSeconds(15);
                   o.Limits.KeepAliveTimeout = TimeSpan.FromSeconds(60);
               });
               web.Configure(ConfigurePipeline);
           })
           .ConfigureServices(services =>
           {
               services.ConfigureHttpJsonOptions(options =>
               {
                   options.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
                   options.SerializerOptions.PropertyNameCaseInsensitive = true;
               });
               // Hands the parent's mediator instance to the child host, so commands reach the
               // handlers registered in the application container.
               services.AddSingleton<IMediator>(_appServices.GetRequiredService<IMediator>());
               // One RequestLimiter shares a single semaphore across all requests, while the
               // IMiddleware types are resolved from the container on each request.
               services.AddSingleton<RequestLimiter>();
               services.AddTransient<ClientTimeoutMiddleware>();
               services.AddTransient<RequestLimiterMiddleware>();
               services.AddHttpLogging(options =>
               {
                   options.LoggingFields = HttpLoggingFields.All;
                   options.RequestBodyLogLimit = 4096;
                   options.ResponseBodyLogLimit = 4096;
               });
           })
           .ConfigureLogging(logging =>
           {
               // Clears the default providers and registers the parent's ILoggerFactory, so child
               // host logs follow the application's logging setup.
               logging.ClearProviders();
               logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
               logging.Services.AddSingleton(loggerFactory);
           })
           .Build();
    }

    private void ConfigurePipeline(IApplicationBuilder app)
    {
        // Placed first so it catches exceptions from logging, timeout, limiter and endpoints:
        // ArgumentException becomes 400, cancellation 499, anything else 500, with the message
        // returned as JSON.
        app.UseExceptionHandler(errApp => errApp.Run(async ctx =>
        {
            var ex = ctx.Features.Get<Microsoft.AspNetCore.Diagnostics.IExceptionHandlerFeature>()?.Error;
            ctx.Response.StatusCode = ex switch
            {
                ArgumentException => 400,
                OperationCanceledException => 499,
                _ => 500
            };
            await ctx.Response.WriteAsJsonAsync(new { error = ex?.Message ?? "Internal server error" });
        }));
        app.UseHttpLogging();
        app.UseMiddleware<ClientTimeoutMiddleware>();
        app.UseMiddleware<RequestLimiterMiddleware>();
        app.UseRouting();
        app.UseEndpoints(e => { e.MapAllEndpoints(); });
    }

    private async Task StopInternalAsync()
    {
        if( _host is null )
        {
            return;
        }
        // The host gets five seconds to stop; if StopAsync throws, _host keeps its value and the
        // token source is still disposed.
        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        try
        {
            await _host.StopAsync(cts.Token);
            _host.Dispose();
            _host = null;
        }
        finally { cts?.Dispose(); }
    }

    /// <summary>
    /// Waits for any StartAsync in progress before stopping the host.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _locker.WaitAsync();
        try
        {
            await StopInternalAsync();
        }
        finally { _locker.Release(); }
    }
}
