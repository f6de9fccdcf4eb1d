/*
 * A message handler that gets a token from the provider and adds it as a Key header before passing
 * each request down the handler chain.
 */
namespace Biometric.ApiClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

internal class TokenHandler : DelegatingHandler
{
    private TokenProvider _credentialProvider;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Runs for every request; the provider's cache avoids a login while the token is
        // unexpired.
        var token = await _credentialProvider.GetToken();
        request.Headers.Add("Key", token.Key);
        return await base.SendAsync(request, cancellationToken);
    }
}
