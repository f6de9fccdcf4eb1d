/*
 * Exercises the API Client against BiometricServer, started in-process on a free port. Tests read
 * the server's Store service to see what requests arrived and what tokens it issued. Connect
 * builds the client the way the app does: an in-memory configuration holding only ServerAddress,
 * then Initialize with admin credentials and a ten-second timeout. It must run after the server
 * has started. Each test owns its server and port, and await using disposes the server when the
 * test ends.
 */
using System.Net;
using System.Text.Json;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Core.Enums;
using Biometric.Stubs;
using Biometric.Tests.WebApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Biometric.Tests.ApiClient;

/// <summary>
/// Client against the server stand-in started in-process, built as the app builds it.
/// </summary>
public class ClientTests
{
    /// <summary>
    /// The default password matches the "admin:secret" login the servers are started with. Only the
    /// refusal test passes a different one.
    /// </summary>
    private static Client Connect(int port, string password = "secret")
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ServerAddress"] = $"http://127.0.0.1:{port}/" })
            .Build();
        var client = new Client(NullLogger<IClient>.Instance, configuration);
        client.Initialize("admin", password, TimeSpan.FromSeconds(10));
        return client;
    }

    [Fact]
    public async Task TokenIsObtainedOnceAndSentAsBearerWithTheMetadata()
    {
        var port = TerminalServerTests.FreePort();
        // user: "admin:secret" seeds the login that Connect authenticates with.
        await using var server = BiometricServer.Start(port, user: "admin:secret");
        var store = server.Services.GetRequiredService<Store>();
        var client = Connect(port);
        client.SetMetadata(m => { m.TerminalId = "T-1"; m.Hostname = "desk"; });

        await client.GetAccessRightsAsync();
        await client.PostControllerAsync(new ControllerModel { Title = "door" });

        // Two calls but only one issued token shows the client reuses its token. The Authorization
        // header last received must be one the store issued.
        Assert.Equal(1, store.IssuedTokens);
        Assert.True(store.IsIssued(store.LastHeaders["Authorization"]));
        // WindowsUser is never set in SetMetadata, so "Undefined" is what goes out when that field
        // is left unset.
        Assert.Equal(("T-1", "desk", "Undefined"),
            (store.LastHeaders["POS-TerminalId"], store.LastHeaders["POS-Hostname"], store.LastHeaders["POS-WindowsUser"]));
    }

    [Fact]
    public async Task EmployeesArePagedWithAndWithoutDeletedOnes()
    {
        var port = TerminalServerTests.FreePort();
        var dataFile = Path.GetTempFileName();
        // Seeds five employees, a to e, with ids 1 to 5. is_deleted is true at odd indexes, which
        // are b and d. The default listing therefore yields "ace", and includeDeleted yields
        // "abcde".
        File.WriteAllText(dataFile, JsonSerializer.Serialize(new
        {
            user = new[] { new { id = 1, username = "admin", password = "secret" } },
            employee = "abcde".Select((name, i) => new { id = i + 1, name = name.ToString(), is_deleted = i % 2 == 1 }),
        }));
        try
        {
            await using var server = BiometricServer.Start(port, dataFile);
            var client = Connect(port);

            Assert.Equal("ace", string.Concat((await client.GetEmployeesAsync()).Select(e => e.Name)));
            Assert.Equal("abcde", string.Concat((await client.GetEmployeesAsync(includeDeleted: true)).Select(e => e.Name)));
        }
        finally
        {
            // The server's await using ends with the try block, so it is disposed before the file
            // is deleted. The finally removes the file even when an assertion fails.
            File.Delete(dataFile);
        }
    }

    [Fact]
    public async Task ControllerIsCreatedUpdatedAndDeleted()
    {
        var port = TerminalServerTests.FreePort();
        await using var server = BiometricServer.Start(port, user: "admin:secret");
        var client = Connect(port);

        // The created controller's id carries through the patch and the delete. The delete is
        // soft: the controller leaves the default list but returns, with IsDeleted set, when
        // deleted ones are included.
        var created = await client.PostControllerAsync(new ControllerModel { Model = ControllerModelEnum.HikVision, Title = "door" });
        created.Title = "gate";
        var patched = await client.PatchControllerAsync(created);
        Assert.True(await client.DeleteController(created.Id));

        Assert.Equal((1, "gate", ControllerModelEnum.HikVision), (patched.Id, patched.Title, patched.Model));
        Assert.Empty(await client.GetControllersAsync());
        Assert.True(Assert.Single(await client.GetControllersAsync(includeDeleted: true)).IsDeleted);
    }

    [Fact]
    public async Task RefusedCallsSurfaceAsHttpRequestExceptionWithTheStatus()
    {
        var port = TerminalServerTests.FreePort();
        await using var server = BiometricServer.Start(port, user: "admin:secret");

        // Freeing a licence is refused with 403 even with valid credentials, while a wrong
        // password fails at the token request with 401. Both surface as HttpRequestException
        // carrying StatusCode.
        var licence = await Assert.ThrowsAsync<HttpRequestException>(() => Connect(port).FreeLicenseByController(1));
        var login = await Assert.ThrowsAsync<HttpRequestException>(() => Connect(port, "wrong").TryGetToken());

        Assert.Equal((HttpStatusCode.Forbidden, HttpStatusCode.Unauthorized), (licence.StatusCode, login.StatusCode));
    }
}
