using System.Net.Http.Json;
using Biometric.Core.Models;

namespace Biometric.WebAPI.Terminal.Client;

/// <summary>
/// Asks another terminal's server, at the client's base address, for its controllers.
/// </summary>
public partial class TerminalClient
{
    private readonly HttpClient _httpClient;

    public TerminalClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<IEnumerable<Controller>> GetControllers()
        => await _httpClient.GetFromJsonAsync<List<Controller>>("api/terminal/controllers") ?? [];
}
