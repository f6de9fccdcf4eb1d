/*
 * Checks a login and password against the remote API and, if they are accepted, stores them in the
 * shared settings. TryLoginUser first rejects blank input. It then initializes the client with the
 * credentials and the configured timeout, asks for a token and fetches the organization settings.
 * Only when both remote steps succeed does it write the settings group id, the credentials and the
 * initial-login flag to SettingsProvider. Failures, including exceptions thrown by the client,
 * come back as an unsuccessful LoginCommandResult whose status code names the cause.
 */
using System.Net;
using System.Net.Http;
using Biometric.ApiClient;
using Biometric.Application.Core.Settings;
using Biometric.Application.Requests.Login.Command.Login;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Core.Services.Login;

public sealed class LoginService
{
    private readonly ILogger<LoginService> _logger;
    private readonly IClient _client;
    private readonly SettingsProvider _settingsProvider;

    public LoginService(ILogger<LoginService> logger, IClient client, SettingsProvider settings)
    {
        _logger = logger;
        _client = client;
        _settingsProvider = settings;
    }

    /// <summary>
    /// Succsess is returned only after a token was issued and the organization settings were found,
    /// and SettingsProvider is written only on that path, so a failed attempt leaves the previously
    /// stored credentials untouched.
    /// </summary>
    internal async Task<LoginCommandResult> TryLoginUser(string login, string password)
    {
        try
        {
            // Whitespace-only input counts as empty, so a login of three spaces returns WrongLogin
            // without contacting the server; login is checked first, so if both are blank the
            // result is WrongLogin.
            if (string.IsNullOrWhiteSpace(login))
            {
                return new LoginCommandResult()
                {
                    IsSuccessful = false,
                    Message = "Empty login",
                    Status = LoginStatusCode.WrongLogin
                };
            }
            if (string.IsNullOrWhiteSpace(password))
            {
                return new LoginCommandResult()
                {
                    IsSuccessful = false,
                    Message = "Empty password",
                    Status = LoginStatusCode.WrongPassword
                };
            }

            // RequestTimeout is taken as a number of seconds, for example 30 becomes a 30-second
            // TimeSpan.
            this._client.Initialize(login, password, TimeSpan.FromSeconds(_settingsProvider.RequestTimeout));
            this._logger.LogInformation("Trying to get token: login - " + login);
            if (await this._client.TryGetToken())
            {
                var settings = await this._client.GetOrganizationSettingsAsync();
                // A token alone is not enough: without organization settings the attempt fails
                // with SettingsNotFound and nothing is stored.
                if (settings is null)
                {
                    return new LoginCommandResult()
                    {
                        IsSuccessful = false,
                        Message = "Settings not found",
                        Status = LoginStatusCode.SettingsNotFound,
                    };
                }

                // These four writes happen together only after both remote calls have succeeded;
                // the Id of the fetched settings becomes SettingsGroupId.
                this._settingsProvider.SettingsGroupId = settings.Id;
                this._settingsProvider.Login = login;
                this._settingsProvider.Password = password;
                this._settingsProvider.IsSuccessfulInitialLogin = true;
            }
            else
            {
                // A false result from TryGetToken, with no exception, is reported as wrong
                // credentials.
                return new LoginCommandResult()
                {
                    IsSuccessful = false,
                    Message = "User with given login and password not found",
                    Status = LoginStatusCode.WrongLoginOrPassword,
                };
            }
        }
        catch (HttpRequestException ex)
        {
            this._logger.LogError($"Error while trying to login: {ex}");

            // An HttpRequestException that carries no status code is treated as a connection
            // failure and passes its own message on.
            if (ex.StatusCode is null)
            {
                return new LoginCommandResult()
                {
                    IsSuccessful = false,
                    Message = ex.Message,
                    Status = LoginStatusCode.ConnectionError,
                };
            }
            else if (ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                // HTTP 401 gives the same WrongLoginOrPassword result as a false TryGetToken, so
                // callers cannot tell these two cases apart.
                return new LoginCommandResult()
                {
                    IsSuccessful = false,
                    Message = "User with given login and password not found",
                    Status = LoginStatusCode.WrongLoginOrPassword,
                };
            }
            // Any other HTTP status, for example 500, becomes UnknownError with the exception
            // message.
            return new LoginCommandResult()
            {
                IsSuccessful = false,
                Message = ex.Message,
                Status = LoginStatusCode.UnknownError,
            };
        }
        catch (Exception ex)
        {
            // Exceptions that are not HTTP errors, including ones from
            // GetOrganizationSettingsAsync, also end as UnknownError.
            this._logger.LogError($"Error while trying to login: {ex}");

            return new LoginCommandResult()
            {
                IsSuccessful = false,
                Message = ex.Message,
                Status = LoginStatusCode.UnknownError,
            };
        }
        // Reached only when both the token and the settings were obtained, because every other
        // branch returns earlier.
        this._logger.LogInformation("Successful login");
        return new LoginCommandResult()
        {
            IsSuccessful = true,
            Message = "Successful login",
            Status = LoginStatusCode.Succsess
        };
    }
}
