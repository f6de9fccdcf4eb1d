/*
 * Calls the old server over HTTP with JSON bodies. Send builds each request and, for any path but
 * the token one, fetches a bearer token first when none is held. The token then stays in _access
 * for every later call, so GetEmployees and GetFingerprints work without calling Token first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Biometric.ApiClient.OldModels;
using Newtonsoft.Json;

namespace Biometric.Back.OldSettings
{
    /// <summary>
    /// Client of the old server the employees and fingerprints move from: a token from its
    /// password (taken at the first list asked for, when not taken before), then the lists with that token.
    /// </summary>
    public class OldServerClient
    {
        private readonly Uri _server;
        private readonly string _password;
        private readonly int _timeout;
        private string _access;

        public OldServerClient(string server, string password, int timeout)
        {
            _server = new Uri(server.EndsWith("/") ? server : server + "/");
            _password = password;
            _timeout = timeout;
        }

        public TokenObtainPair Token()
        {
            // Only the password is sent, and the Access token from the answer replaces any earlier
            // one.
            var token = JsonConvert.DeserializeObject<TokenObtainPair>(Send("POST", "token/", JsonConvert.SerializeObject(new { password = _password })));
            _access = token.Access;
            return token;
        }

        public List<EmployeeModel> GetEmployees()
        {
            return JsonConvert.DeserializeObject<List<EmployeeModel>>(Send("GET", "employees/", null));
        }

        public List<FingerprintModel> GetFingerprints()
        {
            return JsonConvert.DeserializeObject<List<FingerprintModel>>(Send("GET", "fingerprints/", null));
        }

        private string Send(string method, string path, string body)
        {
            var request = WebRequest.CreateHttp(new Uri(_server, path));
            request.Method = method;
            // HttpWebRequest.Timeout is in milliseconds, so _timeout must be given in
            // milliseconds.
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            // The token request is exempt, which stops Token from recursing through Send, and it
            // goes out without an Authorization header while no token is held.
            if (_access == null && path != "token/")
                Token();
            if (_access != null)
                request.Headers.Add("Authorization", "Bearer " + _access);
            if (body != null)
            {
                var data = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            // GetResponse throws WebException on an error status or a timeout, so failures reach
            // callers as exceptions rather than as an error body.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
