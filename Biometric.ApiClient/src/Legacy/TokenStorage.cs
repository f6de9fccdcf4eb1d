/*
 * Caches one access token per server address, login and password in a process-wide dictionary. The
 * client is asked for a fresh token only when none is cached or the cached one has expired by
 * local time.
 */
using System;
using System.Collections.Generic;
using Biometric.ApiClient.Models;

namespace Biometric.ApiClient
{
    /// <summary>
    /// Keeps one token per server and credentials and fetches a new one when it has expired.
    /// </summary>
    public static class TokenStorage
    {
        private static readonly Dictionary<string, Token> _tokens = new Dictionary<string, Token>();
        private static readonly object _locker = new object();

        public static string GetToken(BiometricApiClient client, string login, string pas)
        {
            var key = $"{client.ServerAddress}|{login}|{pas}";
            // The single lock makes the check and the refresh one step, so concurrent callers with
            // one key trigger a single request; callers with other keys wait too.
            lock (_locker)
            {
                if (!_tokens.TryGetValue(key, out var token) || token.ExpirationTime <= DateTime.Now)
                {
                    token = client.Token(new TokenUser { Login = login, Password = pas });
                    _tokens[key] = token;
                }
                return token.Access;
            }
        }
    }

    public enum LogMessageType
    {
        Info,
        Error
    }
}
