/*
 * Exchanges employee attendance records with a remote REST server over HTTP, sending them as XML
 * to create, update and delete them. The attendance calls share the static token: Auth stores the
 * login response, each request puts it in the query string as key, and Logout sends it back and
 * clears it. When OpenAttendance gets a 409 and time control checking is on, it hands over to
 * ConflictRequest, which deletes today's still-running shifts and retries the open. CheckCache
 * replays the pending-sends pool, and CheckCanUserAuth checks credentials against any URL using
 * only local state.
 */
using Biometric.External.ExternalModels;
using Biometric.Back.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Security;
using Biometric.Back.Cache;

namespace Biometric.Back.iikoApi
{
    public class IikoBiometricApiClient
    {
        /// <summary>
        /// These fields are static, so every instance shares them, and each new instance overwrites
        /// them from SettingsLoader. _chain is used directly as a URL prefix, so it must end with a
        /// slash for paths such as "resto/api/auth" to join correctly.
        /// </summary>
        public static string _userName;
        public static string _password;
        public static string _chain;
        /// <summary>
        /// Holds the login response body, and null means no session is open. Logout skips its
        /// request when this is null, DeleteAttendance logs in first when it is null, and
        /// ConflictRequest's retry asks for a fresh login when it is null.
        /// </summary>
        public static string _token;
        private static AttendanceToSendCache _attendanceToSendCache;

        /// <summary>
        /// Settings are read once here. Later changes in SettingsLoader only take effect when
        /// another client is constructed.
        /// </summary>
        public IikoBiometricApiClient()
        {
            _userName = SettingsLoader.Instance.UserName;
            _password = SettingsLoader.Instance.Password;
            _chain = SettingsLoader.Instance.Chain;
            _attendanceToSendCache = AttendanceToSendCache.Instance;
        }

        /// <summary>
        /// Logs in by POSTing login and pass as query-string parameters, then stores the whole
        /// response body as _token. On a WebException it logs the status and body, leaves _token as
        /// it was, and rethrows only when isThrowingExceptions is true. Other exception types are
        /// not caught and pass straight to the caller.
        /// </summary>
        public void Auth(bool isThrowingExceptions = false)
        {
            try
            {
                var prms = new Dictionary<string, object> { { "login", _userName}, { "pass", _password } };
                // With login "admin" and pass "x" this builds "?login=admin&pass=x". The Count
                // check is always true here because the dictionary has two entries.
                string urlAuth = (prms.Count > 0 ? "?" + string.Join("&", prms.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "");
                NLogger.Log.Info("URL: " + _chain + "resto/api/auth");

                var auth = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/auth" + urlAuth)); // URL запроса аутентификации

                auth.Method = "POST";
                // The timeout is in milliseconds, so 10000 is ten seconds. Every HttpWebRequest in
                // this class uses the same value.
                auth.Timeout = 10000;
                auth.ContentType = "application/x-www-form-urlencoded";

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info("URL: " + _chain + "resto/api/auth");
                NLogger.Log.Info("Method: " + auth.Method);
                NLogger.Log.Info($"Timeout: {auth.Timeout}");
                NLogger.Log.Info("ContentType: " + auth.ContentType);
                NLogger.Log.Info("========================================");
                var authResponse = (HttpWebResponse)auth.GetResponse();               // получение токена дя авторизации
                var authStreamReader = new StreamReader(authResponse.GetResponseStream());
                var response = authStreamReader.ReadToEnd();
                // The body is stored as-is, without trimming or parsing, and is later pasted into
                // query strings as key.
                _token = response;    // запись токена
                NLogger.Log.Info("token received");
            }
            catch (WebException exception)
            {
                // exception.Response is null when no reply came back at all, for example on a
                // timeout or a connection failure. That is why all three values use
                // null-conditional access and may themselves be null.
                var httpStatusCode = (exception.Response as HttpWebResponse)?.StatusCode;
                var exceptionResponseStream = exception.Response?.GetResponseStream();
                var exceptionReason = (exception.Response as HttpWebResponse)?.StatusDescription;
                if (exceptionResponseStream != null)
                {
                    var exceptionResponseBody = new StreamReader(exceptionResponseStream).ReadToEnd();
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::Auth {httpStatusCode}, \n responseBody: {exceptionResponseBody} \n reason: {exceptionReason}",
                        exception);
                }
                else
                {
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::Auth {httpStatusCode}, \n there is no response stream",
                        exception);
                }

                if (isThrowingExceptions)
                    throw exception;
            }
        }

        /// <summary>
        /// Does nothing when no token is held. Otherwise it POSTs the token as key and clears
        /// _token only after a successful response. On a WebException the token stays set, so later
        /// null checks in DeleteAttendance and ConflictRequest treat the session as still open.
        /// </summary>
        public void Logout(bool isThrowingExceptions = false)
        {
            try
            {
                if (_token == null)
                    return;
                var prms = new Dictionary<string, object> { { "key", _token } };
                string urlAuth = (prms.Count > 0 ? "?" + string.Join("&", prms.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "");

                var auth = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/logout" + urlAuth));

                auth.Method = "POST";
                auth.Timeout = 10000;
                auth.ContentType = "application/x-www-form-urlencoded";

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info("URL: " + _chain + "resto/api/logout");
                NLogger.Log.Info("Method: " + auth.Method);
                NLogger.Log.Info($"Timeout: {auth.Timeout}");
                NLogger.Log.Info("ContentType: " + auth.ContentType);
                NLogger.Log.Info("========================================");
                var authResponse = (HttpWebResponse)auth.GetResponse();
                var authStreamReader = new StreamReader(authResponse.GetResponseStream());
                var response = authStreamReader.ReadToEnd();
                NLogger.Log.Info(response ?? "");
                _token = null;
            }
            catch (WebException exception)
            {
                var httpStatusCode = (exception.Response as HttpWebResponse)?.StatusCode;
                NLogger.Log.Error(exception.Message);
                NLogger.Log.Error(exception.StackTrace);

                if (isThrowingExceptions)
                    throw exception;
            }
        }

        /// <summary>
        /// Serializes the attendance to XML, POSTs it to create, and deserializes the server's
        /// reply into result. It logs in first only when auth is true, so a caller passing false
        /// must already hold a token. On success it logs out and returns true. On a WebException,
        /// result falls back to the input; a 409 with TimeControlCheck on is handed to
        /// ConflictRequest, whose return value and result are passed through, and any other failure
        /// logs out and returns false.
        /// </summary>
        public bool OpenAttendance(IikoAttendance attendance, out IikoAttendance result, bool auth)
        {
            try
            {
                NLogger.Log.Info(
                    $"Sending Attendance:EmployeeId {attendance.EmployeeId}, Department {attendance.DepartmentId}, From {attendance.DateFrom}");
                if (auth)
                {
                    Auth();
                }
                // If Auth was skipped or failed, _token may be null. Concatenating null gives an
                // empty string, so the URL then ends in "key=".
                var createAttendance = (HttpWebRequest)WebRequest.Create(new System.Uri(_chain +
                    "resto/api/employees/attendance/create/" +
                    "?key=" + _token));

                createAttendance.Method = "POST";
                createAttendance.ContentType = "application/xml";
                createAttendance.Timeout = 10000;

                var xs = new XmlSerializer(typeof(IikoAttendance));

                string textRequestBody;
                using (var xmlRequestBody = new Utf8StringWriter())
                {
                    xs.Serialize(xmlRequestBody, attendance);
                    textRequestBody = xmlRequestBody.ToString();
                }
                var bytesRequestBody = Encoding.UTF8.GetBytes(textRequestBody);
                // The using block closes the request stream, which HttpWebRequest requires before
                // GetResponse is called.
                using (var requestBodyWriter = createAttendance.GetRequestStream())
                {
                    requestBodyWriter.Write(bytesRequestBody, 0, bytesRequestBody.Length);
                }

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info("URL: " + _chain +
                    "resto/api/employees/attendance/create/");
                NLogger.Log.Info("Method: " + createAttendance.Method);
                NLogger.Log.Info($"Timeout: {createAttendance.Timeout}");
                NLogger.Log.Info("ContentType: " + createAttendance.ContentType);
                NLogger.Log.Info("Request body: " + textRequestBody);
                NLogger.Log.Info("========================================");
                var createAttendanceResponse = (HttpWebResponse)createAttendance.GetResponse();
                var createAttendanceResponseStream = createAttendanceResponse.GetResponseStream();
                // The same serializer reads the reply, so the server must answer with a single
                // attendance element. A body that does not match makes Deserialize throw
                // InvalidOperationException, which this method does not catch.
                result = (IikoAttendance)xs.Deserialize(createAttendanceResponseStream);
                NLogger.Log.Info("Got result: " + result.Id);

                Logout();
                return true;
            }
            catch (WebException exception)
            {
                result = attendance;
                var httpStatusCode = (exception.Response as HttpWebResponse)?.StatusCode;
                var exceptionResponseStream = exception.Response?.GetResponseStream();
                var exceptionReason = (exception.Response as HttpWebResponse)?.StatusDescription;
                string exceptionResponseBody = null;
                if (exceptionResponseStream != null)
                {
                    exceptionResponseBody = new StreamReader(exceptionResponseStream).ReadToEnd();
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::OpenAttendance {httpStatusCode}, \n responseBody: {exceptionResponseBody} \n reason: {exceptionReason}",
                        exception);
                }
                else
                {
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::OpenAttendance {httpStatusCode}, \n there is no response stream",
                        exception);
                }
                // On this path Logout has not run yet, so the token from this call is still set.
                // ConflictRequest uses that token in its GET before any delete logs out.
                if (httpStatusCode == HttpStatusCode.Conflict
                    && SettingsLoader.Instance.TimeControlCheck)
                {
                    bool isOpen = ConflictRequest(attendance.EmployeeId, exceptionResponseBody, attendance, out IikoAttendance resultOpening);
                    result = resultOpening;
                    return isOpen;
                }
                // Any other WebException logs out before returning false. Exceptions of other
                // types pass to the caller without a logout.
                Logout();

                return false;
            }
        }

        /// <summary>
        /// Fetches today's shifts for the employee, deletes every one that ends after now, then
        /// opens the new shift again. It returns false with a null result when today has no shifts,
        /// when no blocking shift was deleted, or on any exception.
        /// </summary>
        private bool ConflictRequest(string employeeId, string responseBody, IikoAttendance attendance, out IikoAttendance resultOpening)
        {
            try
            {
                string responseReturn = null;

                // The time is captured once, so every fetched shift is compared against the same
                // instant.
                var timeNow = DateTime.Now;
                // Unlike the HttpWebRequest calls, this client has no explicit timeout, so
                // HttpClient's default of 100 seconds applies.
                HttpClientHandler handler = new HttpClientHandler { UseCookies = false };
                var client = new HttpClient(handler);

                // Both from and to are today's local date in yyyy-MM-dd format, so the query
                // covers a single day.
                HttpRequestMessage request = new HttpRequestMessage()
                {
                    Method = HttpMethod.Get,
                    RequestUri = new System.Uri(_chain +
                        "resto/api/employees/attendance/byEmployee/" + employeeId +
                        "/?from=" + DateTime.Now.ToString("yyyy-MM-dd") + "&to=" +
                        DateTime.Now.ToString("yyyy-MM-dd") + "&key=" + _token),

                };

                NLogger.Log.Info(_chain + "resto/api/employees/attendance/byEmployee/" + employeeId);
                using (var response = client.SendAsync(request).Result) // отправка запроса
                {
                    // Blocking on .Result waits for the request to finish. A non-2xx status throws
                    // HttpRequestException, which the general catch below turns into false.
                    response.EnsureSuccessStatusCode();
                    responseReturn = response.Content.ReadAsStringAsync().Result;
                    NLogger.Log.Info(responseReturn);
                }

                // The reply is expected to be an Attendances wrapper. If it does not match,
                // Deserialize throws and the catch returns false.
                var xss = new XmlSerializer(typeof(Attendances));
                var res = new Attendances();

                using (var sr = new StringReader(responseReturn))
                {
                    res = (Attendances)xss.Deserialize(sr);
                }

                bool anyDeleted = false;
                if (res.Attendance.Count != 0)
                {
                    foreach (var item in res.Attendance)
                    {
                        // Only shifts ending after the current moment count as blocking; shifts
                        // already finished are kept. The retry runs only if at least one
                        // delete succeeded.
                        if (item.DateTo > timeNow)
                        {
                            // The listed item is rebuilt as an IikoAttendance because
                            // DeleteAttendance takes that type; its Id is converted to a string.
                            IikoAttendance att = new IikoAttendance
                            {
                                Id = item.Id.ToString(),
                                EmployeeId = item.EmployeeId,
                                DepartmentId = item.DepartmentId,
                                DateFrom = item.DateFrom,
                                DateTo = item.DateTo
                            };
                            // The |= operator keeps going through every blocking shift after a
                            // failed delete and records whether any delete succeeded. For example,
                            // if the first of three deletes fails and the second succeeds,
                            // anyDeleted is true. Each delete logs out in its finally block, so
                            // the next one finds _token null and logs in again.
                            anyDeleted |= DeleteAttendance(att);
                        }
                    }
                    // DeleteAttendance logs out in its finally block, which clears the token, so
                    // the retry logs in again unless that logout failed. A second 409 can come
                    // back here again.
                    if (anyDeleted)
                    {
                        bool isOpen = OpenAttendance(attendance, out IikoAttendance resultOpen, _token == null);
                        resultOpening = resultOpen;
                        return isOpen;
                    }
                }
                resultOpening = null;
                return false;
            }
            catch (Exception exp)
            {
                // This catches every exception type, including AggregateException from the
                // blocking .Result calls and XML errors, and logs only the message.
                NLogger.Log.Error(exp.Message);

                resultOpening = null;
                return false;
            }
        }

        /// <summary>
        /// Sends a DELETE to byId/&lt;Id&gt; with the token, logging in first only when no token is
        /// held. It returns true for a success status and false on a WebException. The finally
        /// block always logs out, so a caller's own session also ends here. If that Auth fails,
        /// _token stays null and the DELETE goes out with an empty key.
        /// </summary>
        public bool DeleteAttendance(IikoAttendance attendance)
        {
            try
            {
                NLogger.Log.Info("Deleting Attendance: Id " + attendance.Id);
                if (_token == null)
                    Auth();
                var deleteAttendance = (HttpWebRequest)WebRequest.Create(new System.Uri(_chain +
                    "resto/api/employees/attendance/byId/" + attendance.Id +
                    "?key=" + _token));

                deleteAttendance.Method = "DELETE";
                deleteAttendance.ContentType = "application/xml";
                deleteAttendance.Timeout = 10000;

                var xs = new XmlSerializer(typeof(IikoAttendance));

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info("URL: " + _chain +
                    "resto/api/employees/attendance/byId/" + attendance.Id);
                NLogger.Log.Info("Method: " + deleteAttendance.Method);
                NLogger.Log.Info($"Timeout: {deleteAttendance.Timeout}");
                NLogger.Log.Info("ContentType: " + deleteAttendance.ContentType);
                NLogger.Log.Info("========================================");
                var deleteAttendanceResponse = (HttpWebResponse)deleteAttendance.GetResponse();
                // Only the status matters here, so the response is closed without reading its
                // body.
                deleteAttendanceResponse.Close();
                return true;
            }
            catch (WebException exception)
            {
                var httpStatusCode = (exception.Response as HttpWebResponse)?.StatusCode;
                var exceptionResponseStream = exception.Response?.GetResponseStream();
                var exceptionReason = (exception.Response as HttpWebResponse)?.StatusDescription;
                if (exceptionResponseStream != null)
                {
                    var exceptionResponseBody = new StreamReader(exceptionResponseStream).ReadToEnd();
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::DeleteAttendance {httpStatusCode}, \n responseBody: {exceptionResponseBody} \n reason: {exceptionReason}",
                        exception);
                }
                else
                {
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::DeleteAttendance {httpStatusCode}, \n there is no response stream",
                        exception);
                }

                return false;
            }
            finally
            {
                Logout();
            }
        }

        /// <summary>
        /// Always logs in, POSTs the attendance XML to create, and returns true on success without
        /// parsing the reply. Unlike OpenAttendance, it has no 409 handling. Logout runs at the end
        /// of the try and again in the finally block. The second call returns at once when the
        /// first one cleared _token, and it retries when the first one failed.
        /// </summary>
        public bool CreateAttendanceFinal(IikoAttendance attendance, bool checkCache)
        {
            try
            {
                NLogger.Log.Info(
                    $"Sending Attendance:EmployeeId {attendance.EmployeeId}, Department {attendance.DepartmentId}, From {attendance.DateFrom}, To {attendance.DateTo}");
                Auth();
                var createAttendance = (HttpWebRequest)WebRequest.Create(new System.Uri(_chain +
                    "resto/api/employees/attendance/create/" +
                    "?key=" + _token));

                createAttendance.Method = "POST";
                createAttendance.ContentType = "application/xml";
                createAttendance.Timeout = 10000;

                var xs = new XmlSerializer(typeof(IikoAttendance));

                string textRequestBody;
                using (var xmlRequestBody = new Utf8StringWriter())
                {
                    xs.Serialize(xmlRequestBody, attendance);
                    textRequestBody = xmlRequestBody.ToString();
                }
                var bytesRequestBody = Encoding.UTF8.GetBytes(textRequestBody);
                using (var requestBodyWriter = createAttendance.GetRequestStream())
                {
                    requestBodyWriter.Write(bytesRequestBody, 0, bytesRequestBody.Length);
                }

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info("URL: " + _chain +
                    "resto/api/employees/attendance/create/");
                NLogger.Log.Info("Method: " + createAttendance.Method);
                NLogger.Log.Info($"Timeout: {createAttendance.Timeout}");
                NLogger.Log.Info("ContentType: " + createAttendance.ContentType);
                NLogger.Log.Info("RequestBody: " + textRequestBody);
                NLogger.Log.Info("========================================");
                var createAttendanceResponse = (HttpWebResponse)createAttendance.GetResponse();
                var createAttendanceStreamReader = new StreamReader(createAttendanceResponse.GetResponseStream());
                var response = createAttendanceStreamReader.ReadToEnd();

                Logout();
                return true;
            }
            catch (WebException exception)
            {
                var httpStatusCode = (exception.Response as HttpWebResponse)?.StatusCode;
                var exceptionResponseStream = exception.Response?.GetResponseStream();
                var exceptionReason = (exception.Response as HttpWebResponse)?.StatusDescription;
                if (exceptionResponseStream != null)
                {
                    var exceptionResponseBody = new StreamReader(exceptionResponseStream).ReadToEnd();
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::CreateAttendanceFinal {httpStatusCode}, \n responseBody: {exceptionResponseBody} \n reason: {exceptionReason}",
                        exception);
                }
                else
                {
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::CreateAttendanceFinal {httpStatusCode}, \n there is no response stream",
                        exception);
                }

                return false;
            }
            finally
            {
                Logout();
            }
        }

        /// <summary>
        /// Follows the same steps as CreateAttendanceFinal but POSTs to the update endpoint. When
        /// checkCache is true and the update succeeds, it replays the pending pool before logging
        /// out. CheckCache calls back into this method with checkCache false, so the replay does
        /// not nest.
        /// </summary>
        public bool CloseAttendance(IikoAttendance attendance, bool checkCache = false)
        {
            try
            {
                NLogger.Log.Info(
                    $"Sending Attendance:EmployeeId {attendance.EmployeeId}, Department {attendance.DepartmentId}, From {attendance.DateFrom}, To {attendance.DateTo}");
                Auth();
                var closeAttendance = (HttpWebRequest)WebRequest.Create(new System.Uri(_chain +
                    "resto/api/employees/attendance/update/" +
                    "?key=" + _token));

                closeAttendance.Method = "POST";
                closeAttendance.ContentType = "application/xml";
                closeAttendance.Timeout = 10000;

                var xs = new XmlSerializer(typeof(IikoAttendance));

                string textRequestBody;
                using (var xmlRequestBody = new Utf8StringWriter())
                {
                    xs.Serialize(xmlRequestBody, attendance);
                    textRequestBody = xmlRequestBody.ToString();
                }
                var bytesRequestBody = Encoding.UTF8.GetBytes(textRequestBody);
                using (var requestBodyWriter = closeAttendance.GetRequestStream())
                {
                    requestBodyWriter.Write(bytesRequestBody, 0, bytesRequestBody.Length);
                }

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info("URL: " + _chain +
                    "resto/api/employees/attendance/update/");
                NLogger.Log.Info("Method: " + closeAttendance.Method);
                NLogger.Log.Info($"Timeout: {closeAttendance.Timeout}");
                NLogger.Log.Info("ContentType: " + closeAttendance.ContentType);
                NLogger.Log.Info("RequestBody: " + textRequestBody);
                NLogger.Log.Info("========================================");
                var closeAttendanceResponse = (HttpWebResponse)closeAttendance.GetResponse();
                var closeAttendanceStreamReader = new StreamReader(closeAttendanceResponse.GetResponseStream());
                var response = closeAttendanceStreamReader.ReadToEnd();
                // This runs only after a successful update. When the pool is non-empty, each
                // nested send logs in and out again and replaces this call's token. If the last
                // nested logout succeeded, the Logout below then finds null and returns.
                if (checkCache)
                    CheckCache();

                Logout();
                return true;
            }
            catch (WebException exception)
            {
                var httpStatusCode = (exception.Response as HttpWebResponse)?.StatusCode;
                var exceptionResponseStream = exception.Response?.GetResponseStream();
                var exceptionReason = (exception.Response as HttpWebResponse)?.StatusDescription;
                if (exceptionResponseStream != null)
                {
                    var exceptionResponseBody = new StreamReader(exceptionResponseStream).ReadToEnd();
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::CloseAttendance {httpStatusCode}, \n responseBody: {exceptionResponseBody} \n reason: {exceptionReason}",
                        exception);
                }
                else
                {
                    NLogger.Log.Error(
                        $"iikoBiometricApiClient::CloseAttendance {httpStatusCode}, \n there is no response stream",
                        exception);
                }

                return false;
            }
            finally
            {
                Logout();
            }
        }

        /// <summary>
        /// Works on a ToList snapshot, so entries can be removed while the loop runs. Each entry is
        /// sent up to 10 times and stops at the first success: Item2 true sends it as an update
        /// through CloseAttendance, and false sends it as a create through CreateAttendanceFinal.
        /// An entry whose first two sends fail and third succeeds makes three calls and is then
        /// removed. Entries that fail all 10 times stay for the next run. An exception other than
        /// WebException ends the whole loop.
        /// </summary>
        public void CheckCache()
        {
            NLogger.Log.Info("Отправка кэш файла для привязок карт(прошло 12 часов).");
            NLogger.Log.Info("Start of calling AttendanceToSendCache line 71 , CheckCache method");
            foreach (var pair in _attendanceToSendCache.Cache.List.ToList())
            {
                bool correctness = false;
                for (int i = 0; i < 10 && !correctness; i++)
                {
                    if (pair.Item2)
                    {
                        correctness = CloseAttendance(pair.Item1, false);
                    }
                    else
                    {
                        correctness = CreateAttendanceFinal(pair.Item1, false);
                    }
                }

                NLogger.Log.Info("Start of calling AttendanceToSendCache line 86 , CheckCache method (nested construction)");
                if (correctness)
                    _attendanceToSendCache.Cache.Remove(pair);
                NLogger.Log.Info("Start of calling AttendanceToSendCache line 88 , CheckCache method (nested construction)");
            }
            NLogger.Log.Info("End of calling AttendanceToSendCache line 90 , CheckCache method");
        }

        /// <summary>
        /// Tries to log in to the given server URL with the given credentials and returns the HTTP
        /// status. That is the response code on success or on an HTTP error, and BadRequest when no
        /// response came back at all. The finally block then tries a logout, using whatever body
        /// was received as key. After a failed login the body is still empty, so the logout is sent
        /// with "key=". The static fields are never read or changed.
        /// </summary>
        public HttpStatusCode CheckCanUserAuth(string url, string login, string password)
        {
            HttpStatusCode result;
            string body = String.Empty;
            try
            {
                //do auth
                var prms = new Dictionary<string, object> { { "login", login }, { "pass", password } };
                string urlAuth = (prms.Count > 0 ? "?" + string.Join("&", prms.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "");

                var auth = (HttpWebRequest)WebRequest.Create(new Uri(url + "resto/api/auth" + urlAuth)); // URL запроса аутентификации

                auth.Method = "POST";
                auth.Timeout = 10000;
                auth.ContentType = "application/x-www-form-urlencoded";

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info("URL: " + url + "resto/api/auth");
                NLogger.Log.Info("Method: " + auth.Method);
                NLogger.Log.Info($"Timeout: {auth.Timeout}");
                NLogger.Log.Info("ContentType: " + auth.ContentType);
                NLogger.Log.Info("========================================");
                var authResponse = (HttpWebResponse)auth.GetResponse();
                var authStreamReader = new StreamReader(authResponse.GetResponseStream());
                body = authStreamReader.ReadToEnd();

                result = authResponse.StatusCode;

                NLogger.Log.Info("==============RESPONSE INFO:=============");
                NLogger.Log.Info($"StatusCode: {authResponse.StatusCode}");
                NLogger.Log.Info("ContentType: " + authResponse.ContentType);
                NLogger.Log.Info("========================================");
            }
            catch (WebException webEx)
            {
                var response = (HttpWebResponse)webEx.Response;
                if (response != null)
                    result = response.StatusCode;
                else
                    result = HttpStatusCode.BadRequest;
                NLogger.Log.Info("==============RESPONSE INFO:=============");
                NLogger.Log.Info($"StatusCode: {response?.StatusCode}");
                NLogger.Log.Info("ContentType: " + response?.ContentType);
                NLogger.Log.Info("========================================");
            }
            finally
            {
                // The logout has its own try block, so a logout failure cannot replace the status
                // already stored in result. Only a WebException is caught here; any other
                // exception from the logout would propagate.
                try
                {
                //do logout
                var prms = new Dictionary<string, object> { { "key", body } };
                string urlAuth = (prms.Count > 0 ? "?" + string.Join("&", prms.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "");

                var auth = (HttpWebRequest)WebRequest.Create(new Uri(url + "resto/api/logout" + urlAuth));

                auth.Method = "POST";
                auth.Timeout = 10000;
                auth.ContentType = "application/x-www-form-urlencoded";

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info("URL: " + url + "resto/api/logout");
                NLogger.Log.Info("Method: " + auth.Method);
                NLogger.Log.Info($"Timeout: {auth.Timeout}");
                NLogger.Log.Info("ContentType: " + auth.ContentType);
                NLogger.Log.Info("========================================");
                var authResponse = (HttpWebResponse)auth.GetResponse();
                var authStreamReader = new StreamReader(authResponse.GetResponseStream()); 
                var responseBody = authStreamReader.ReadToEnd();

                NLogger.Log.Info("==============RESPONSE INFO:=============");
                NLogger.Log.Info($"StatusCode: {authResponse.StatusCode}");
                NLogger.Log.Info("ContentType: " + authResponse.ContentType);
                NLogger.Log.Info("Body: " + responseBody);
                NLogger.Log.Info("========================================");
                }
                catch (WebException logoutEx)
                {
                    NLogger.Log.Error(logoutEx.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// The Encoding property reports UTF-8, so XmlSerializer writes encoding="utf-8" in the XML
        /// declaration, matching the Encoding.UTF8 bytes sent in request bodies. A plain
        /// StringWriter reports UTF-16.
        /// </summary>
        sealed class Utf8StringWriter : StringWriter //нужен для правильной передачи кириллицы
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
