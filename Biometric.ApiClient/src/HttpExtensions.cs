/*
 * Extension helpers for the client: one turns a failed response into an exception carrying the
 * body, the other copies metadata into default headers.
 */
using System.Net.Http;

namespace Biometric.ApiClient;

public static class HttpExtensions
{
  	/// <summary>
  	/// Passes the status code along, so callers can read HttpRequestException.StatusCode. A 404
  	/// gives "Not successful status code: NotFound, details:" followed by the body.
  	/// </summary>
  	public static async Task ThrowIfNotSuccsessStatusCode(this HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"Not successful status code: {response.StatusCode}, details: {await response.Content.ReadAsStringAsync()}", null, response.StatusCode);
        }
    }

	public static void AddMetadataToClient(this HttpClient client, ApiClientMetadata metadata)
	{
		client.DefaultRequestHeaders.Add("POS-TerminalId", metadata.TerminalId);
		client.DefaultRequestHeaders.Add("POS-TerminalGroupId", metadata.TerminalGroupId);
		client.DefaultRequestHeaders.Add("POS-ApplicationVersion", metadata.ApplicationVersion);
		client.DefaultRequestHeaders.Add("POS-WindowsUser", metadata.WindowsUser);
		client.DefaultRequestHeaders.Add("POS-Hostname", metadata.Hostname);
	}
}
