/*
 * Starts the real terminal HTTP server on a loopback port with only logging, MediatR handlers and
 * the application server registered. It then sends requests to the mobile endpoints. A ping must
 * return the JSON string "OK", and bodies that are malformed or name an unknown pmid must get 400
 * Bad Request.
 */
using System.Net;
using System.Net.Sockets;
using Biometric.WebAPI;
using Biometric.WebAPI.Terminal.Server;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Tests.WebApi;

public class TerminalServerTests
{
    /// <summary>
    /// Binding to port 0 makes the OS assign a free port. The listener is stopped so the server
    /// under test can bind that port.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task ServerAnswersPingAndRejectsAnUnboundMobileBody()
    {
        await using var services = new ServiceCollection()
            .AddLogging()
            .AddMediatR(c => c.RegisterServicesFromAssemblyContaining<ITerminalServer>())
            .AddApplicationServer()
            .BuildServiceProvider();
        var server = services.GetRequiredService<ITerminalServer>();
        var port = FreePort();
        await server.StartAsync(port);
        Assert.Equal((true, port), (server.IsRunning, server.CurrentPort));

        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        var ping = await http.PostAsync("api/mobile/ping", null);
        // The body is the quoted JSON string, not bare text.
        Assert.Equal((HttpStatusCode.OK, "\"OK\""), (ping.StatusCode, await ping.Content.ReadAsStringAsync()));

        // The JSON has no closing brace and the pmid is not a GUID, so the request must fail with
        // 400.
        var json = new StringContent("{\"pmid\": \"not a guid\"", System.Text.Encoding.UTF8, "application/json");
        Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsync("api/mobile/processevent", json)).StatusCode);
        // A well-formed random GUID matches no stored data and is also answered with 400.
        var noAttendance = new StringContent("{\"pmid\": \"" + Guid.NewGuid() + "\"}", System.Text.Encoding.UTF8, "application/json");
        Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsync("api/mobile/processevent", noAttendance)).StatusCode);
    }
}
