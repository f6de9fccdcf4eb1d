/*
 * Reads the request body as text; buffering and leaveOpen keep the stream usable and seekable for
 * later readers.
 */
using Microsoft.AspNetCore.Http;

namespace Biometric.WebAPI.Terminal.Server;
public static class HttpContextExtensions
{
    public static async Task<string> ReadBodyAsStringAsync(this HttpRequest request, CancellationToken ct)
    {
        request.EnableBuffering();
        using var reader = new StreamReader(request.Body, leaveOpen: true);
        var body = await reader.ReadToEndAsync(ct);
        // Rewind so the next reader sees the whole body from the start.
        request.Body.Position = 0;
        return body;
    }
}
