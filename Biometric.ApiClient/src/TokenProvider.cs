/*
 * Logs in with stored credentials and caches the returned token until its expiration time has
 * passed, then posts the login again.
 */
using Biometric.ApiClient.Models;
using System.Net.Http.Json;

namespace Biometric.ApiClient;

internal class TokenProvider
{
    private string _url;
    private string _login;
    private string _password;
	private TimeSpan _timeout;
    private Token? _token;
    
    public TokenProvider(string url, string login, string password, TimeSpan timeout)
    {      
        _url = url ?? throw new ArgumentNullException(nameof(url));
        _login = login ?? throw new ArgumentNullException(nameof(login));
        _password = password ?? throw new ArgumentNullException(nameof(password));
		_timeout = timeout;
	}

    public async Task<Token> GetToken()
    {
        // Compares against local DateTime.Now, so the cache holds only while ExpirationTime is
        // later than the local clock.
        if(_token is not null && _token.ExpirationTime > DateTime.Now)
            return _token;

        // A fresh HttpClient is used for each login, so the token request carries none of the main
        // client's headers or base address and uses its own timeout.
        using (var httpClient = new HttpClient())
        {
            // The URL is the base address text plus token/, so the base must end in a slash for
            // token to form its own path segment.
            using (var request = new HttpRequestMessage(new HttpMethod("POST"), _url + "token/"))
            {
				httpClient.Timeout = _timeout;
				request.Content = JsonContent.Create(new
                {
                    username = _login,
                    password = _password,
                });
                request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                var response = await httpClient.SendAsync(request);
                // A failed login throws HttpRequestException and leaves any earlier token
                // untouched.
                response.EnsureSuccessStatusCode();
                _token = await response.Content.ReadFromJsonAsync<Token>();
            }
        }

        // A body deserializing to null stores null and throws here, so the next call logs in
        // again.
        return _token ?? throw new NullReferenceException("Failed to parse token from response");
    }
}
