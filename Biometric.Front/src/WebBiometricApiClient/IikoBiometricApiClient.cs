/*
 * Wraps a remote back-office REST API for the front plugin: it logs in, calls the employee,
 * department, attendance and card endpoints, and logs out again. Configure has to run first,
 * because it copies the user name, password and the two base addresses (chain and server) from the
 * loaded settings into static fields. Auth and every request read those fields. Each data method
 * follows the same cycle: if no token is held it calls Auth, sends the request with the token as
 * the key query parameter, and then calls Logout in a finally block. Logout clears the shared
 * static token, so the next call logs in again. HttpWebRequest failures arrive as WebException;
 * their status and body are logged, and the data methods return null or false instead of throwing.
 * OpenAttendance hands an HTTP 409 to ConflictRequest, which deletes today's still-open
 * attendances and retries the open once, guarded by a per-thread flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Biometric.External;
using Biometric.External.ExternalModels;
using Biometric.Front.DTOs;
using Biometric.Front.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace Biometric.Front.WebBiometricApiClient
{
    /// <summary>
    /// All fields are static, so every instance shares one set of credentials, one pair of base
    /// addresses and one token. Disposing any instance logs that shared token out.
    /// </summary>
    public class IikoBiometricApiClient : IDisposable
    {
        /// <summary>
        /// Login credentials copied from settings by Configure; Auth sends them as the login and
        /// pass query parameters.
        /// </summary>
        private static string _userName;
        private static string _password;
        /// <summary>
        /// Base address for every call made with chainOrServer true. Relative paths such as
        /// resto/api/auth are appended by plain string concatenation, so the value needs a trailing
        /// slash for the path to join correctly.
        /// </summary>
        private static string _chain;
        /// <summary>
        /// Base address used when chainOrServer is false, which only NewCard does, for its login,
        /// its card update and its logout.
        /// </summary>
        private static string _server;

        /// <summary>
        /// Session key returned by the auth call; null means no session is held. Unlike the retry
        /// flag it is not thread-static, so every thread shares the same value, and any Logout
        /// clears it for all of them.
        /// </summary>
        private static string _token;

        /// <summary>
        /// Set while a conflict retry is running, so a second conflict does not start another one.
        /// </summary>
        [ThreadStatic]
        private static bool _conflictRetrying;


        /// <summary>
        /// Checks that settings and credentials exist, stores them in the static fields, then tests
        /// them with one login and logout against the chain address. Auth and Logout handle
        /// WebException themselves and only log it. The catch here therefore reacts to other errors
        /// and shows a message in the front UI instead of throwing. One example is a
        /// UriFormatException when an address setting is null and the concatenated text is not an
        /// absolute URI.
        /// </summary>
        public void Configure()
        {
            PluginContext.Log.Info("[iikoBiometricApiClient:InitIIkoBiometricApiClient] Starting...");
            var _settings = Settings.SettingsLoader.Instance.Settings;

            // Missing settings or credentials are the only case that throws out of Configure;
            // later failures are logged and reported instead.
            if (_settings == null ||
                _settings.UserName == null ||
                _settings.Password == null)
            {
                throw new WebException("Failed to load valid settings");
            }

            try
            {
                _userName = _settings.UserName;
                _password = _settings.Password;
                _chain = _settings.Chain;
                _server = _settings.IikoServerAddress;

                // On the normal path this pair leaves _token null again, so Configure does not
                // keep a session open.
                Auth(true);
                Logout(true);
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"[IikoBiometricApiClient:InitIIkoBiometricApiClient] Loaded settings might be incorrect! Error: {exception}");
                PluginContext.Operations.AddErrorMessage("Settings might be incorrect!", Resources.ProductName);
            }
        }

        #region Authorization
        /// <summary>
        /// Logs in against the chain address when chainOrServer is true, otherwise against the
        /// server address, and stores the whole response body as _token. The credentials travel as
        /// query parameters on a POST with no body. On WebException the status and body are logged
        /// and _token keeps whatever value it had before. Callers then send their request with that
        /// value.
        /// </summary>
        public void Auth(bool chainOrServer)
        {
            try
            {

                Dictionary<string, object> parameters = new Dictionary<string, object> { { "login", _userName }, { "pass", _password } };
                // Joins key=value pairs with & behind a single ?, inserting the values as they
                // are. For user U and password P this yields ?login=U&pass=P. The Count test
                // always passes because the dictionary is built with two entries.
                string parsedParameters = parameters.Count > 0 ? "?" + string.Join("&", parameters.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "";

                if (chainOrServer)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/auth" + parsedParameters));
                    request.Method = "POST";
                    request.Timeout = 10000;
                    request.ContentType = "application/x-www-form-urlencoded";
                    PluginContext.Log.Info("==============REQUEST INFO:=============");
                    PluginContext.Log.Info($"URL: {_chain + "resto/api/auth"}");
                    PluginContext.Log.Info($"Method: {request.Method}");
                    PluginContext.Log.Info($"Timeout: {request.Timeout}");
                    PluginContext.Log.Info($"ContentType: {request.ContentType}");
                    PluginContext.Log.Info("========================================");
                    // GetResponse throws WebException for non-success statuses, which is how a
                    // rejected login reaches the catch below.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    // The token is the raw response text, taken without parsing or trimming.
                    _token = result;
                    PluginContext.Log.Info($"[iikoBiometricApiClient:Auth] token: {_token}");
                }
                else
                {
                    PluginContext.Log.Info($"URL: {_server + "resto/api/auth"}");
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                        new Uri(_server + "resto/api/auth" + parsedParameters));
                    request.Method = "POST";
                    request.Timeout = 10000;
                    request.ContentType = "application/x-www-form-urlencoded";
                    PluginContext.Log.Info("==============REQUEST INFO:=============");
                    PluginContext.Log.Info($"URL: {_server + "resto/api/auth"}");
                    PluginContext.Log.Info($"Method: {request.Method}");
                    PluginContext.Log.Info($"Timeout: {request.Timeout}");
                    PluginContext.Log.Info($"ContentType: {request.ContentType}");
                    PluginContext.Log.Info("========================================");
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    _token = result;
                    PluginContext.Log.Info($"token: {_token}");
                }
            }
            catch (WebException exc)
            {
                
                PluginContext.Log.Error($"[iikoBiometricApiClient:Auth] Error: {exc}");

                // exc.Response is null for timeouts and connection failures, hence the
                // null-conditional reads and the branch for a missing response stream.
                HttpStatusCode? statusCode = (exc.Response as HttpWebResponse)?.StatusCode;
                Stream responseStream = exc.Response?.GetResponseStream();
                string responseStatus = (exc.Response as HttpWebResponse)?.StatusDescription;
                if (responseStream != null)
                {
                    string responseBody = new StreamReader(responseStream).ReadToEnd();
                    PluginContext.Log.Error($"[iikoBiometricApiClient:Auth] {statusCode}, \n responseBody: {responseBody} \n reason: {responseStatus}", exc);
                }
                else
                {
                    PluginContext.Log.Error($"[iikoBiometricApiClient:Auth] {statusCode}, \n there is no response stream", exc);

                }
            }
        }
            

        /// <summary>
        /// Ends the session held in _token. If a token is passed, it first replaces _token. With no
        /// token at all it returns without sending anything. _token is cleared both after a
        /// successful logout and after a WebException, so a failed logout still leaves the client
        /// logged out locally and the next call logs in afresh.
        /// </summary>
        public void Logout(bool chainOrServer, string token = null)
        {
            try 
            {

                if (token != null)
                    _token = token;

                // This early return makes a second Logout in a row send nothing, as happens when a
                // finally block runs after an inner logout has already cleared the token.
                if (_token == null)
                    return;

                // The session key goes in the key query parameter; for token T the query is
                // ?key=T.
                Dictionary<string, object> parameters = new Dictionary<string, object> { { "key", _token } };
                string parsedParameters = parameters.Count > 0 ? "?" + string.Join("&", parameters.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "";

                if (chainOrServer)
                {

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/logout" + parsedParameters));
                    request.Method = "POST";
                    request.Timeout = 10000;
                    request.ContentType = "application/x-www-form-urlencoded";
                    PluginContext.Log.Info("==============REQUEST INFO:=============");
                    PluginContext.Log.Info($"URL: {_chain + "resto/api/logout"}{parsedParameters}");
                    PluginContext.Log.Info($"Method: {request.Method}");
                    PluginContext.Log.Info($"Timeout: {request.Timeout}");
                    PluginContext.Log.Info($"ContentType: {request.ContentType}");
                    PluginContext.Log.Info($"token: {_token}");
                    PluginContext.Log.Info("========================================");
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    PluginContext.Log.Info("[iikoBiometricApiClient:Logout] " + result);
                    _token = null;
                }
                else
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(_server + "resto/api/logout" + parsedParameters));
                    request.Method = "POST";
                    request.Timeout = 10000;
                    request.ContentType = "application/x-www-form-urlencoded";
                    PluginContext.Log.Info("==============REQUEST INFO:=============");
                    PluginContext.Log.Info($"URL: {_server + "resto/api/logout"}{parsedParameters}");
                    PluginContext.Log.Info($"Method: {request.Method}");
                    PluginContext.Log.Info($"Timeout: {request.Timeout}");
                    PluginContext.Log.Info($"ContentType: {request.ContentType}");
                    PluginContext.Log.Info($"token: {_token}");
                    PluginContext.Log.Info("========================================");
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    PluginContext.Log.Info("[iikoBiometricApiClient:Logout] " + result);
                    _token = null;
                }

            }
            catch (WebException exс)
            {
                var errorCode = (exс.Response as HttpWebResponse)?.StatusCode;

                PluginContext.Log.Error($"[iikoBiometricApiClient:Logout] Error: {exс}");

                // Cleared even on failure, so later calls start from a new Auth rather than
                // reusing the key the server just refused.
                _token = null;

            }
        }
        #endregion

        #region Employees
        /// <summary>
        /// Reads the employee list from the chain address and returns it as MainXml, or null on
        /// WebException. The XML body is not bound with XmlSerializer. It is loaded into an
        /// XmlDocument, converted to JSON by Json.NET's SerializeXmlNode, and then deserialized
        /// into MainXml. MainXml's shape therefore follows Json.NET's XML-to-JSON mapping: elements
        /// become properties, repeated elements become arrays and attributes get an @ prefix. XML
        /// or JSON errors are not caught here and leave the method after the finally logout.
        /// </summary>
        public MainXml GetEmployees()
        {
            try
            {
                // Reuses a held token, otherwise logs in. If that login fails, _token stays null
                // and the URL ends in ?key= with an empty value, which leads into the WebException
                // path.
                if (_token == null)
                    Auth(true);

                var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/" + "?key=" + _token));

                webRequest.Method = "GET";
                webRequest.ContentType = "application/xml";
                webRequest.Timeout = 10000;
                var serializer = new XmlSerializer(typeof(Employees));

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/" + "?key=" + _token);
                PluginContext.Log.Info($"Method: {webRequest.Method}");
                PluginContext.Log.Info($"Timeout: {webRequest.Timeout}");
                PluginContext.Log.Info($"ContentType: {webRequest.ContentType}");
                PluginContext.Log.Info("token: " + _token);
                PluginContext.Log.Info("========================================");

                WebResponse webResponse = webRequest.GetResponse();

                Stream webStream = webResponse.GetResponseStream();
                StreamReader responseReader =
                    new StreamReader(webStream, encoding: Encoding.UTF8);
                string response = responseReader.ReadToEnd();

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(response);
                // Converting through JSON lets MainXml be a Json.NET model instead of an
                // XmlSerializer-annotated one.
                string jsonText = JsonConvert.SerializeXmlNode(doc);

                MainXml result = JsonConvert.DeserializeObject<MainXml>(jsonText);


                return result;
            }
            catch (WebException exс)
            {
                var errorCode = (exс.Response as HttpWebResponse)?.StatusCode;
                Stream responseStream = exс.Response?.GetResponseStream();
                string responseStatus = (exс.Response as HttpWebResponse)?.StatusDescription;
                if (responseStream != null)
                {
                    string responseBody = new StreamReader(responseStream).ReadToEnd();
                    PluginContext.Log.Error($"[iikoBiometricApiClient:GetEmployees] {errorCode}, \n responseBody: {responseBody} \n reason: {responseStatus}", exс);
                }
                else
                {
                    PluginContext.Log.Error($"[iikoBiometricApiClient:GetEmployees] {errorCode}, \n there is no response stream", exс);
                }

                return null;
            }
            finally
            {
                // Each call ends its session here on success and on failure, so the next public
                // call normally begins with a fresh login.
                Logout(true);
            }
            
        }

        #endregion

        #region Departments
        /// <summary>
        /// Fetches corporation departments from the chain address and binds the XML directly with
        /// XmlSerializer into CorporateItemDtoes; returns null on WebException.
        /// </summary>
        public CorporateItemDtoes GetDepartments()
        {
            try
            {
                CorporateItemDtoes result;
                if (_token == null)
                    Auth(true);

                var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/corporation/departments?key=" + _token));

                webRequest.Method = "GET";
                webRequest.ContentType = "application/xml";
                webRequest.Timeout = 10000;
                var serializer = new XmlSerializer(typeof(CorporateItemDtoes));

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/corporation/departments?key=" + _token);
                PluginContext.Log.Info($"Method: {webRequest.Method}");
                PluginContext.Log.Info($"Timeout: {webRequest.Timeout}");
                PluginContext.Log.Info($"ContentType: {webRequest.ContentType}");
                PluginContext.Log.Info("token: " + _token);
                PluginContext.Log.Info("========================================");

                WebResponse webResponse = webRequest.GetResponse();

                Stream webStream = webResponse.GetResponseStream();
                StreamReader responseReader =
                    new StreamReader(webStream, encoding: Encoding.UTF8);
                string response = responseReader.ReadToEnd();


                using (StringReader reader = new StringReader(response))
                {
                    // Deserialize throws InvalidOperationException on XML that does not match
                    // CorporateItemDtoes. That is not a WebException, so it leaves the method
                    // after the finally logout.
                    result = (CorporateItemDtoes)serializer.Deserialize(reader);
                }

                return result;
            }
            catch (WebException exс)
            {
                // Same logging pattern as Auth: status, body and reason are logged only when the
                // server actually answered.
                var errorCode = (exс.Response as HttpWebResponse)?.StatusCode;
                Stream responseStream = exс.Response?.GetResponseStream();
                string responseStatus = (exс.Response as HttpWebResponse)?.StatusDescription;
                if (responseStream != null)
                {
                    string responseBody = new StreamReader(responseStream).ReadToEnd();
                    PluginContext.Log.Error($"[iikoBiometricApiClient:GetDepartments] {errorCode}, \n responseBody: {responseBody} \n reason: {responseStatus}", exс);
                }
                else
                {
                    PluginContext.Log.Error($"[iikoBiometricApiClient:GetDepartments] {errorCode}, \n there is no response stream", exс);
                }

                return null;
            }
            finally
            {
                Logout(true);
            }
            
        }

        #endregion

        #region Attendance
        /// <summary>
        /// Creates an attendance record on the chain address and returns the server's copy,
        /// including its Id, in result. On WebException, result is the input attendance and the
        /// method returns false. The exception is HTTP 409 with the TimeControlCheck setting on
        /// while this thread is not already retrying. In that case ConflictRequest decides the
        /// outcome and its output replaces result, which is null if that path gives up.
        /// </summary>
        public bool OpenAttendance(IikoAttendance attendance, out IikoAttendance result)
        {
            try
            {
                PluginContext.Log.Info($"[iikoBiometricApiClient:OpenAttendance] EmployeeId {attendance.EmployeeId}, " +
                                       $"Department {attendance.DepartmentId}, " +
                                       $"From {attendance.DateFrom}");

                if (_token == null) Auth(true);

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/create/?key=" + _token));
                webRequest.Method = "POST";
                webRequest.ContentType = "application/xml";
                webRequest.Timeout = 10000;

                // One serializer writes the request body and reads the response, so the reply must
                // carry the same root element or Deserialize throws.
                var serializer = new XmlSerializer(typeof(IikoAttendance));

                var xmlresult = string.Empty;
                using (var sww = new Utf8StringWriter())
                {
                    serializer.Serialize(sww, attendance);
                    xmlresult = sww.ToString(); // Your XML
                }
            
                // The body has to be written to the request stream before GetResponse, which is
                // the call that sends the request and reads the reply.
                byte[] byteArray = Encoding.UTF8.GetBytes(xmlresult);
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(byteArray, 0, byteArray.Length);
                }

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/attendance/create/?key=" + _token);
                PluginContext.Log.Info($"Method: {webRequest.Method}");
                PluginContext.Log.Info($"Timeout: {webRequest.Timeout}");
                PluginContext.Log.Info($"ContentType: {webRequest.ContentType}");
                PluginContext.Log.Info($"Request body: {xmlresult}");
                PluginContext.Log.Info("token: " + _token);
                PluginContext.Log.Info("========================================");

                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = response.GetResponseStream();

                // A deserialization failure raises InvalidOperationException rather than
                // WebException, so it escapes this method after the finally logout.
                result = (IikoAttendance)serializer.Deserialize(stream);

                PluginContext.Log.Info($"[iikoBiometricApiClient:OpenAttendance] Got result: {result.Id}");
                return true;
            }
            catch (WebException exc)
            {
                // The out parameter must be assigned on every path; echoing the input gives
                // callers their original data back on failure.
                result = attendance;

                HttpStatusCode? errorCode = (exc.Response as HttpWebResponse)?.StatusCode;
                Stream responseStream = exc.Response?.GetResponseStream();
                string responseStatus = (exc.Response as HttpWebResponse)?.StatusDescription;

                string errorResponse = null;

                if (responseStream != null)
                {
                    errorResponse = new StreamReader(responseStream).ReadToEnd();
                    PluginContext.Log.Error($"[iikoBiometricApiClient:OpenAttendance] {errorCode}, \n responseBody: {errorResponse} \n reason: {responseStatus}", exc);
                }
                else
                {
                    PluginContext.Log.Error($"[iikoBiometricApiClient:OpenAttendance] {errorCode}, \n there is no response stream", exc);
                }

                // The 409 retry runs at most once per thread, because the nested OpenAttendance
                // inside ConflictRequest sees _conflictRetrying set and returns false here instead
                // of recursing. The return value is computed before the finally below, so
                // ConflictRequest still uses the current token. When it retried, the nested calls
                // have already cleared _token and the finally logout sends nothing.
                if (errorCode == HttpStatusCode.Conflict && Settings.SettingsLoader.Instance.Settings.TimeControlCheck && !_conflictRetrying)
                    return ConflictRequest(attendance.EmployeeId, errorResponse, attendance, out result);

                return false;
            }
            finally
            {
                Logout(true);
            }
        }

        /// <summary>
        /// Resolves a 409 on open by reading the employee's attendances for today from the chain
        /// address and deleting each one whose DateTo is after the current time. It then retries
        /// OpenAttendance once. The retry happens whenever today's list is non-empty, even if
        /// nothing was deleted, and whether or not each delete succeeded. An empty list or any
        /// exception returns false with resultOpening null. For example, opening at 09:00 while
        /// today's list holds one record ending at 18:00 and one ending at 08:00 deletes only the
        /// first before retrying.
        /// </summary>
        private bool ConflictRequest(string employeeId, string responseBody, IikoAttendance attendance, out IikoAttendance resultOpening)
        {
            try
            {
                string resp = null;
                // Captured once, so every entry below is compared against the same instant.
                var today = DateTime.Now;

                // UseCookies is off, so the handler keeps no cookie state and the session key
                // travels only in the query string.
                var handler = new HttpClientHandler() { UseCookies = false };
                var client = new HttpClient(handler);
                var request = new HttpRequestMessage();
                request.Method = HttpMethod.Get;
                // from and to are both today's local date in yyyy-MM-dd form, which restricts the
                // query to the current day.
                request.RequestUri = new Uri(_chain +
                                             "resto/api/employees/attendance/byEmployee/" +
                                             employeeId +
                                             "/?from=" +
                                             DateTime.Now.ToString("yyyy-MM-dd") +
                                             "&to=" +
                                             DateTime.Now.ToString("yyyy-MM-dd") +
                                             "&key=" + _token);
                PluginContext.Log.Info($"{request.RequestUri}");

                // .Result blocks this thread until the reply arrives. A transport failure surfaces
                // as AggregateException, and EnsureSuccessStatusCode turns a non-success status
                // into HttpRequestException; the general catch handles both.
                using (var response = client.SendAsync(request).Result)
                {
                    response.EnsureSuccessStatusCode();
                    resp = response.Content.ReadAsStringAsync().Result;
                    PluginContext.Log.Info(resp);
                }

                var newSerializer = new XmlSerializer(typeof(Attendances));
                var serializer = new Attendances();

                using (StringReader reader = new StringReader(resp))
                {
                    serializer = (Attendances)newSerializer.Deserialize(reader);
                }

                if (serializer.Attendance.Count != 0)
                {
                    foreach (var s in serializer.Attendance)
                    {
                        // Only entries ending after now are removed; entries that already ended
                        // earlier today stay in place.
                        if (s.DateTo > today)
                        {
                            var closeAttendance = new IikoAttendance
                            {
                                Id = s.Id.ToString(),
                                EmployeeId = s.EmployeeId,
                                DepartmentId = s.DepartmentId,
                                DateFrom = s.DateFrom,
                                DateTo = s.DateTo
                            };
                            // DeleteAttendance ends with its own logout, so the next delete or the
                            // retry logs in again.
                            DeleteAttendance(closeAttendance);
                        }
                    }

                    bool reopened;
                    IikoAttendance result;
                    try
                    {
                        // The flag is set only around the retry and reset in finally, so it is
                        // false again for later opens on this thread even if the retry throws.
                        _conflictRetrying = true;
                        reopened = OpenAttendance(attendance, out result);
                    }
                    finally
                    {
                        _conflictRetrying = false;
                    }
                    resultOpening = result;
                    return reopened;
                }

                resultOpening = null;
                return false;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
                resultOpening = null;
                return false;
            }
        }

        /// <summary>
        /// Deletes one attendance by its Id on the chain address; only Id is read from the
        /// argument. It returns true when the server answers with a success status, since
        /// GetResponse throws WebException otherwise. The response body is not read.
        /// </summary>
        public bool DeleteAttendance(IikoAttendance attendance)
        {
            try
            {
                PluginContext.Log.Info($"[iikoBiometricApiClient:DeleteAttendance] Id {attendance.Id}");

                if (_token == null) Auth(true);

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/byId/" + attendance.Id + "?key=" + _token));
                webRequest.Method = "DELETE";
                webRequest.ContentType = "application/xml";
                webRequest.Timeout = 10000;

                var serializer = new XmlSerializer(typeof(IikoAttendance));

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/attendance/byId/" + attendance.Id + "?key=" + _token);
                PluginContext.Log.Info($"Method: {webRequest.Method}");
                PluginContext.Log.Info($"Timeout: {webRequest.Timeout}");
                PluginContext.Log.Info($"ContentType: {webRequest.ContentType}");
                PluginContext.Log.Info("token: " + _token);
                PluginContext.Log.Info("========================================");
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                return true;

            }
            catch (WebException exc)
            {
                var errorCode = (exc.Response as HttpWebResponse)?.StatusCode;
                Stream responseStream = exc.Response?.GetResponseStream();
                string responseStatus = (exc.Response as HttpWebResponse)?.StatusDescription;
                if (responseStream != null)
                {
                    string responseBody = new StreamReader(responseStream).ReadToEnd();
                    PluginContext.Log.Error($"[iikoBiometricApiClient:DeleteAttendance] {errorCode}, \n responseBody: {responseBody} \n reason: {responseStatus}", exc);
                }
                else
                {
                    PluginContext.Log.Error($"[iikoBiometricApiClient:DeleteAttendance] {errorCode}, \n there is no response stream", exc);
                }

                return false;
            }
            finally
            {
                Logout(true);
            }
        }

        /// <summary>
        /// Posts an attendance, logged with both DateFrom and DateTo, to the same create endpoint
        /// OpenAttendance uses, but without conflict handling. Any WebException, 409 included,
        /// gives false. Success is judged only by GetResponse not throwing; the body is read and
        /// not examined.
        /// </summary>
        public bool CreateAttendanceFinal(IikoAttendance attendance)
        {
            try
            {
                PluginContext.Log.Info($"[iikoBiometricApiClient:CreateAttendanceFinal] EmployeeId {attendance.EmployeeId}, " +
                                        $"Department {attendance.DepartmentId}, " +
                                        $"From {attendance.DateFrom}, " +
                                        $"To {attendance.DateTo}");
                if (_token == null) Auth(true);

                HttpWebRequest webRequest2 = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/create/?key=" + _token));
                webRequest2.Method = "POST";
                webRequest2.ContentType = "application/xml";
                webRequest2.Timeout = 10000;

                var serializer = new XmlSerializer(typeof(IikoAttendance));

                var xmlresult = string.Empty;
                using (var sww = new Utf8StringWriter())
                {
                    serializer.Serialize(sww, attendance);
                    xmlresult = sww.ToString(); // Your XML
                }

                byte[] byteArray = Encoding.UTF8.GetBytes(xmlresult);
                using (Stream requestStream = webRequest2.GetRequestStream())
                {
                    requestStream.Write(byteArray, 0, byteArray.Length);
                }

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/attendance/create/?key=" + _token);
                PluginContext.Log.Info($"Method: {webRequest2.Method}");
                PluginContext.Log.Info($"Timeout: {webRequest2.Timeout}");
                PluginContext.Log.Info($"ContentType: {webRequest2.ContentType}");
                PluginContext.Log.Info($"RequestBody: {xmlresult}");
                PluginContext.Log.Info("token: " + _token);
                PluginContext.Log.Info("========================================");
                HttpWebResponse response = (HttpWebResponse)webRequest2.GetResponse();
                string result = new StreamReader(response.GetResponseStream()).ReadToEnd();


                return true;

            }
            catch (WebException exc)
            {
                var errorCode = (exc.Response as HttpWebResponse)?.StatusCode;
                Stream responseStream = exc.Response?.GetResponseStream();
                string responseStatus = (exc.Response as HttpWebResponse)?.StatusDescription;
                if (responseStream != null)
                {
                    string responseBody = new StreamReader(responseStream).ReadToEnd();
                    PluginContext.Log.Error($"[iikoBiometricApiClient:CreateAttendanceFinal] {errorCode}, \n responseBody: {responseBody} \n reason: {responseStatus}", exc);
                }
                else
                {
                    PluginContext.Log.Error($"[iikoBiometricApiClient:CreateAttendanceFinal]  {errorCode}, \n there is no response stream", exc);
                }

                return false;
            }
            finally
            {
                Logout(true);
            }
            
        }

        /// <summary>
        /// Sends the attendance to the update endpoint on the chain address and returns true on a
        /// success status. A 409 with TimeControlCheck enabled also returns true, with a warning
        /// that the record is to be removed from the cache. Other failures return false.
        /// </summary>
        public bool CloseAttendance(IikoAttendance attendance)
        {
            try
            {
                PluginContext.Log.Info($"[iikoBiometricApiClient:CloseAttendance] EmployeeId {attendance.EmployeeId}, " +
                                       $"Department {attendance.DepartmentId}, " +
                                       $"From {attendance.DateFrom}, " +
                                       $"To {attendance.DateTo}");

                if (_token == null) Auth(true);

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/update/?key=" + _token));
                webRequest.Method = "POST";
                webRequest.ContentType = "application/xml";
                webRequest.Timeout = 10000;

                var serializer = new XmlSerializer(typeof(IikoAttendance));

                var xmlresult = string.Empty;
                using (var sww = new Utf8StringWriter())
                {
                    serializer.Serialize(sww, attendance);
                    xmlresult = sww.ToString(); // Your XML
                }

                byte[] byteArray = Encoding.UTF8.GetBytes(xmlresult);
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(byteArray, 0, byteArray.Length);
                }

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/attendance/update/?key=" + _token);
                PluginContext.Log.Info($"Method: {webRequest.Method}");
                PluginContext.Log.Info($"Timeout: {webRequest.Timeout}");
                PluginContext.Log.Info($"ContentType: {webRequest.ContentType}");
                PluginContext.Log.Info($"RequestBody: {xmlresult}");
                PluginContext.Log.Info("token: " + _token);
                PluginContext.Log.Info("========================================");
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                string result = new StreamReader(response.GetResponseStream()).ReadToEnd();

                return true;
            }
            catch (WebException exc)
            {
                var errorCode = (exc.Response as HttpWebResponse)?.StatusCode;
                Stream responseStream = exc.Response?.GetResponseStream();
                string responseStatus = (exc.Response as HttpWebResponse)?.StatusDescription;
                string responseBody;
                if (responseStream != null)
                {
                    responseBody = new StreamReader(responseStream).ReadToEnd();
                    PluginContext.Log.Error($"[iikoBiometricApiClient:CloseAttendance] {errorCode}, \n responseBody: {responseBody} \n reason: {responseStatus}", exc);
                }
                else
                {
                    PluginContext.Log.Error($"[iikoBiometricApiClient:CloseAttendance] {errorCode}, \n there is no response stream", exc);
                }

                // Unlike OpenAttendance, no retry is attempted, and returning true makes a
                // conflicted close look the same as a successful one to the caller.
                if (errorCode == HttpStatusCode.Conflict &&
                    Settings.SettingsLoader.Instance.Settings.TimeControlCheck)
                {
                    PluginContext.Log.Warn(
                        "[iikoBiometricApiClient:CloseAttendance] Сonflict detected, remove the attendance from the cache!");
                    return true;
                }

                return false;
            }
            finally
            {
                Logout(true);
            }
            
        }

        /// <summary>
        /// Lists an employee's attendances between from and to, which are inserted into the query
        /// exactly as given, with withPaymentDetails=false. The XML is bound to IikoAttendanceList.
        /// Unlike the other readers it also catches every other exception, so any failure returns
        /// null.
        /// </summary>
        public IikoAttendanceList GetAttendancesByUserId(Guid userId, string from, string to)
        {
            try
            {
                PluginContext.Log.Info($"[iikoBiometricApiClient:GetAttendancesByUserId] Trying to get attendance from iiko for employee with id {userId} from {from} to {to}");

                if (_token == null)
                    Auth(true);

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri($"{_chain}resto/api/employees/attendance/byEmployee/{userId}/?from={from}&to={to}&withPaymentDetails=false&key={_token}"));

                webRequest.Method = "GET";
                webRequest.ContentType = "application/xml";
                webRequest.Timeout = 10000;
                PluginContext.Log.Info("==============REQUEST INFO:=============");
                // Address is the full request URI, key parameter included.
                PluginContext.Log.Info($"URL: {webRequest.Address}");
                PluginContext.Log.Info($"Method: {webRequest.Method}");
                PluginContext.Log.Info($"Timeout: {webRequest.Timeout}");
                PluginContext.Log.Info($"ContentType: {webRequest.ContentType}");
                PluginContext.Log.Info("token: " + _token);
                PluginContext.Log.Info("========================================");
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                var serializer = new XmlSerializer(typeof(IikoAttendanceList));
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info($"Response: {result}");

                // XmlSerializer throws InvalidOperationException on XML that does not match
                // IikoAttendanceList; the general catch below turns that into null.
                var attendanceList = (IikoAttendanceList)serializer.Deserialize(new StringReader(result));

                return attendanceList;
            }
            catch (WebException exc)
            {
                var errorCode = (exc.Response as HttpWebResponse)?.StatusCode;
                Stream responseStream = exc.Response?.GetResponseStream();
                string responseStatus = (exc.Response as HttpWebResponse)?.StatusDescription;
                if (responseStream != null)
                {
                    string responseBody = new StreamReader(responseStream).ReadToEnd();
                    PluginContext.Log.Error($"[iikoBiometricApiClient:GetAttendancesByUserId] {errorCode}, \n responseBody: {responseBody} \n reason: {responseStatus}", exc);
                }
                else
                {
                    PluginContext.Log.Error($"[iikoBiometricApiClient:GetAttendancesByUserId] {errorCode}, \n there is no response stream", exc);
                }
                return null;
            }
            catch (Exception exc)
            {
                PluginContext.Log.Error($"[iikoBiometricApiClient:GetAttendancesByUserId] Error: {exc}");

                return null;
            }
            finally
            {
                Logout(true);
            }
            
           
        }
        #endregion


        /// <summary>
        /// Assigns a random card number to an employee through the server address rather than the
        /// chain address, returning true when the server replies with a success status. The number
        /// comes from four cryptographic random bytes read as an Int32 in machine byte order and
        /// made non-negative with Math.Abs. On little-endian hardware the bytes 39 30 00 00 (hex)
        /// give 12345, which is sent as cardNumber=12345. Any exception returns false.
        /// </summary>
        public bool NewCard(string employeeId)
        {
            try
            {
                // Logs in on the server address, the same host the card update below is sent to.
                if (_token == null) Auth(false);

                var rnd = RandomNumberGenerator.Create();
                var data = new byte[4];
                rnd.GetBytes(data);

                // Math.Abs turns a negative draw such as -42 into 42, so the card number has no
                // sign.
                var cardnum = Math.Abs(BitConverter.ToInt32(data, 0));

                string cardnumber = cardnum.ToString();

                PluginContext.Log.Info("[iikoBiometricApiClient:NewCard] Send card");
                var handler = new HttpClientHandler();
                handler.UseCookies = false;

                using (var httpClient = new HttpClient(handler))
                using (var request = new HttpRequestMessage(new HttpMethod("POST"), _server + "resto/api/employees/byId/" + employeeId + "/?key=" + _token))
                {
                    PluginContext.Log.Info(request.RequestUri.ToString() ?? "");
                    // The key is sent both as a query parameter and as a Cookie header. With
                    // UseCookies off, the hand-written Cookie header is what goes out.
                    request.Headers.TryAddWithoutValidation("Cookie", "key=" + _token);
                    request.Content = new StringContent("cardNumber=" + cardnumber);
                    // The body is a single form field, so the content type is set to
                    // form-urlencoded to match the cardNumber=value text.
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
                    PluginContext.Log.Info($"{request.Content}");
                    var response = httpClient.SendAsync(request).Result;

                    PluginContext.Log.Info($"{response.RequestMessage}");
                    // This logout clears _token, so the one in the finally below finds no token
                    // and sends nothing.
                    Logout(false);
                    // SendAsync does not throw for 4xx or 5xx replies, so error statuses arrive
                    // here and yield false through IsSuccessStatusCode rather than through the
                    // catch.
                    return response.IsSuccessStatusCode;
                }

            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                Logout(false);
            }
        }

        /// <summary>
        /// Logs out against the chain address if a token is still held. Because _token is static,
        /// this ends the session for every instance, not just this one.
        /// </summary>
        public void Dispose()
        {
            if (_token != null)
            {
                Logout(true);
            }
            PluginContext.Log.Info("[IikoBiometricApiClient] Disposed");
        }
    }
}
