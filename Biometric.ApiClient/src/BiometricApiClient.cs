/*
 * Wraps a REST service's endpoints for events, employees, faces, fingerprints, roles, controllers,
 * licenses, organizations, servers, org units and zones in typed methods that build a relative
 * path and pass it to one of six HTTP helpers. GetRequest and PostRequestBody return the JSON
 * response parsed into a model type. PostRequest, PutRequest, PatchRequest and DeleteRequest
 * return the HTTP status code, which each Try method compares with the one code it accepts. The
 * six helpers attach a Bearer token from TokenStorage and the static Headers, then raise a
 * request/response log through the static MessageNotify event in a finally block. Token and
 * TokenByLicense post directly without a token or a log event. The constructor sets process-wide
 * ServicePointManager options that apply to every HttpWebRequest in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using Biometric.ApiClient.Models;
using Newtonsoft.Json;

namespace Biometric.ApiClient
{
    /// <summary>
    /// Only ServerAddress, the timeout and the credentials belong to an instance. Headers and
    /// MessageNotify are static and shared by every instance in the process.
    /// </summary>
    public class BiometricApiClient
    {
        /// <summary>
        /// Timeout in milliseconds, copied onto each request's HttpWebRequest.Timeout. The
        /// constructor fixes it, applying the fallback for small values.
        /// </summary>
        private readonly int _timeout;
        /// <summary>
        /// The login and password are passed with this instance to TokenStorage.GetToken each time
        /// one of the helpers builds its Authorization header.
        /// </summary>
        private readonly string _login;
        private readonly string _pas;
        public Uri ServerAddress { get; set; }
        /// <summary>
        /// Subscribers receive the log text of every helper call from every instance. The event is
        /// raised once per call from a finally block, at Error level when a WebException was caught
        /// and at Info level otherwise.
        /// </summary>
        public static event _mesHandler MessageNotify;
        /// <summary>
        /// AddHeaders copies these onto every request. The foreach in AddHeaders reads this
        /// dictionary directly, so it has to be assigned before the first request is made.
        /// </summary>
        public static Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// The ServicePointManager assignments are static and process-wide. Constructing any client
        /// therefore changes TLS, certificate checking and connection limits for all HttpWebRequest
        /// traffic in the process, and the last constructor call wins.
        /// </summary>
        public BiometricApiClient(Uri serverAddress, int timeout, string Login, string Pas)
        {
            _login = Login;
            _pas = Pas;
            // Values below 5000 fall back to 30000 rather than being raised to the minimum. For
            // example, 3000 becomes 30000, while 5000 and 60000 stay as given.
            _timeout = timeout >= 5000 ? timeout : 30000;
            ServerAddress = serverAddress;
            // With this set, requests that carry a body send Expect: 100-continue and wait for the
            // server's interim reply before sending the body.
            ServicePointManager.Expect100Continue = true;
            // Plain assignment rather than a bitwise OR, so TLS 1.2 is the only protocol offered
            // for outgoing connections.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The callback accepts a server certificate only when the platform's checks report no
            // errors, so a name mismatch, a chain problem or a missing certificate all reject the
            // connection. It replaces any callback installed elsewhere in the process.
            ServicePointManager.ServerCertificateValidationCallback = (l, m, n, o) =>
            {
                return o == SslPolicyErrors.None;
            };

            // Raises the cap on concurrent connections per host, so parallel calls through this
            // client are not queued behind the usual small default.
            ServicePointManager.DefaultConnectionLimit = 9999;
        }

        public DeviceLicense GetDeviceLicense(int licenseId)
        {
            return GetRequest<DeviceLicense>($"device_license/license/{licenseId}/");
        }

        public List<DeviceLicense> GetDeviceLicense()
        {
            return GetRequest<List<DeviceLicense>>("device_license/license/");
        }

        public BiometricEvent GetEvent(int id)
        {
            return GetRequest<BiometricEvent>($"acl/event/{id}");
        }

        public List<BiometricEvent> GetEvent()
        {
            return GetRequest<List<BiometricEvent>>("acl/event/");
        }

        /// <summary>
        /// True only for 201 Created. Any other HTTP status, including 200, gives false. Failures
        /// that produce no HTTP response still throw out of PostRequest.
        /// </summary>
        public bool TryPostEvent(BiometricEvent biometricEvent)
        {
            var statusCode = PostRequest("acl/event/", biometricEvent);
            return statusCode == HttpStatusCode.Created;
        }

        public Employee GetEmployee(int id)
        {
            return GetRequest<Employee>($"acl/employee/{id}/");
        }

        public List<Employee> GetEmployee(bool includeDeleted = false)
        {
            // When includeDeleted is false, no query string is sent at all, leaving the choice to
            // the server's default.
            var url = includeDeleted ? "acl/employee/?includeDeleted=true" : "acl/employee/";
            return GetRequest<List<Employee>>(url);
        }

        public Employee PostEmployee(Employee employee)
        {
            // Unlike TryPostEmployee, this returns the server's JSON reply parsed back into an
            // Employee. Any HTTP error status surfaces as a WebException rather than as a status
            // code.
            return PostRequestBody("acl/employee/", employee);
        }

        public bool TryPostEmployee(Employee employee)
        {
            var statusCode = PostRequest("acl/employee/", employee);
            return statusCode == HttpStatusCode.Created;
        }

        public bool TryPutEmployee(int id, Employee employee)
        {
            var statusCode = PutRequest($"acl/employee/{id}/", employee);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryPatchEmployee(int id, Employee employee)
        {
            var statusCode = PatchRequest($"acl/employee/{id}/", employee);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryDeleteEmployee(int id)
        {
            // Success means 204 No Content. An HTTP error such as 404 comes back from
            // DeleteRequest as a status code, so the result is false rather than an exception.
            return DeleteRequest<Employee>($"acl/employee/{id}/") == HttpStatusCode.NoContent;
        }

        public List<FaceModel> GetFace(Guid? controllerId = null, bool includeDeleted = false)
        {
            // Unlike GetEmployee, includeDeleted is always sent explicitly, as true or false.
            string IncludeDeleted = includeDeleted ? "?includeDeleted=true" : "?includeDeleted=false";
            // Null and Guid.Empty both mean no controller filter. Otherwise controllerId is
            // appended after the first parameter with &, giving
            // acl/face/?includeDeleted=true&controllerId= followed by the Guid in its default
            // hyphenated form.
            return
                controllerId == null || controllerId == Guid.Empty
                ? GetRequest<List<FaceModel>>("acl/face/" + IncludeDeleted)
                : GetRequest<List<FaceModel>>($"acl/face/{IncludeDeleted}&controllerId={controllerId}");
        }

        public FaceModel GetFace(int faceId, Guid? controllerId = null)
        {
            // Here the controllerId is the only query parameter, so it is introduced with ? after
            // the id segment.
            return
                controllerId == null || controllerId == Guid.Empty
                ? GetRequest<FaceModel>($"acl/face/{faceId}/")
                : GetRequest<FaceModel>($"acl/face/{faceId}/?controllerId={controllerId}");
        }

        public bool TryPostFace(FaceModel face, Guid? controllerId = null)
        {
            // The same null-or-Guid.Empty test as in GetFace decides whether the controllerId
            // query is added.
            var statusCode =
                controllerId == null || controllerId == Guid.Empty
                ? PostRequest("acl/face/", face)
                : PostRequest($"acl/face/?controllerId={controllerId}", face);
            return statusCode == HttpStatusCode.Created;
        }

        public bool TryDeleteFace(int id, Guid? controllerId = null)
        {
            // The query form is chosen as in TryPostFace. Success means 204 No Content.
            var statusCode =
                controllerId == null || controllerId == Guid.Empty
                ? DeleteRequest<FaceModel>($"acl/face/{id}/")
                : DeleteRequest<FaceModel>($"acl/face/{id}/?controllerId={controllerId}");
            return statusCode == HttpStatusCode.NoContent;
        }

        public List<FingerprintModel> GetFingerprint(bool includeDeleted = false)
        {
            // As in GetFace, the flag is always sent explicitly, so includeDeleted=false appears
            // in the URL too.
            string IncludeDeleted = includeDeleted ? "?includeDeleted=true" : "?includeDeleted=false";
            return GetRequest<List<FingerprintModel>>("acl/fingerprint/" + IncludeDeleted);
        }

        public FingerprintModel GetFingerprint(int id)
        {
            return GetRequest<FingerprintModel>($"acl/fingerprint/{id}/");
        }

        public bool TryPostFingerprint(FingerprintModel fingerprint)
        {
            var statusCode = PostRequest("acl/fingerprint/", fingerprint);
            // Only 200 OK gives true here, so a 201 Created reply for this path returns false.
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryPutFingerprint(int id, FingerprintModel fingerprint)
        {
            var statusCode = PutRequest($"acl/fingerprint/{id}/", fingerprint);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryPatchFingerprint(int id, FingerprintModel fingerprint)
        {
            var statusCode = PatchRequest($"acl/fingerprint/{id}/", fingerprint);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryDeleteFingerprint(int id)
        {
            return DeleteRequest<Employee>($"acl/fingerprint/{id}/") == HttpStatusCode.NoContent;
        }

        public RoleModel GetRole(int id)
        {
            return GetRequest<RoleModel>($"acl/role/{id}/");
        }

        public List<RoleModel> GetRoles(bool includeDeleted = false)
        {
            var url = includeDeleted ? "acl/role/?includeDeleted=true" : "acl/role/";
            return GetRequest<List<RoleModel>>(url);
        }

        public bool TryPostRole(RoleModel employee)
        {
            var statusCode = PostRequest("acl/role/", employee);
            return statusCode == HttpStatusCode.Created;
        }

        public bool TryPutRole(int id, RoleModel role)
        {
            var statusCode = PutRequest($"acl/role/{id}/", role);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryPatchRole(int id, RoleModel role)
        {
            var statusCode = PatchRequest($"acl/role/{id}/", role);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryDeleteRole(int id)
        {
            return DeleteRequest<RoleModel>($"acl/role/{id}/") == HttpStatusCode.NoContent;
        }

        public List<Controller> GetControllers()
        {
            return GetRequest<List<Controller>>("controllers/");
        }

        public bool TryPostControllers(Controller controllers)
        {
            var statusCode = PostRequest("controllers/", controllers);
            return statusCode == HttpStatusCode.Created;
        }

        public Controller GetControllers(int id)
        {
            return GetRequest<Controller>($"controllers/{id}/");
        }

        public bool TryPutControllers(int id, Controller controller)
        {
            var statusCode = PutRequest($"controllers/{id}/", controller);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryPatchControllers(int id, Controller controller)
        {
            var statusCode = PatchRequest($"controllers/{id}/", controller);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryDeleteControllers(int id)
        {
            return DeleteRequest<Employee>($"controllers/{id}/") == HttpStatusCode.NoContent;
        }

        public List<ControllerModel> GetControllersModel()
        {
            return GetRequest<List<ControllerModel>>("controllers/model/");
        }

        public ControllerModel GetControllersModel(int id)
        {
            return GetRequest<ControllerModel>($"controllers/model/{id}/");
        }

        public List<ControllerType> GetControllersType()
        {
            return GetRequest<List<ControllerType>>("controllers/type/");
        }

        public ControllerType GetControllersType(int id)
        {
            return GetRequest<ControllerType>($"controllers/type/{id}/");
        }

        /// <summary>
        /// Sends a null body, so PostRequestBody writes nothing to the request stream. The reply is
        /// parsed as a Controller.
        /// </summary>
        public Controller FreeLicense(int conrollerId)
        {
            return PostRequestBody<Controller>($"controllers/free_license/{conrollerId}/", null);
        }

        public List<Dealer> GetDealers()
        {
            return GetRequest<List<Dealer>>("org_auth/dealer/");
        }

        public List<OrgAccess> GetOrgAccess()
        {
            return GetRequest<List<OrgAccess>>("org_auth/org_access/");
        }

        public bool TryPostOrgAccess(OrgAccess orgAccess)
        {
            var statusCode = PostRequest("org_auth/org_access/", orgAccess);
            return statusCode == HttpStatusCode.Created;
        }

        public OrgAccess GetOrgAccess(int id)
        {
            return GetRequest<OrgAccess>($"org_auth/org_access/{id}/");
        }

        public bool TryPutOrgAccess(int id, OrgAccess orgAccess)
        {
            var statusCode = PutRequest($"org_auth/org_access/{id}/", orgAccess);
            // This is equivalent to returning statusCode == HttpStatusCode.OK. Other HTTP statuses
            // give false, and failures without a response throw.
            if (statusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool TryPatchOrgAccess(int id, OrgAccess orgAccess)
        {
            var statusCode = PatchRequest($"org_auth/org_access/{id}/", orgAccess);
            if (statusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool TryDeleteOrgAccess(int id)
        {
            // Only 200 OK counts as success for this delete, so a 204 No Content reply returns
            // false.
            return DeleteRequest<Employee>($"org_auth/org_access/{id}/") == HttpStatusCode.OK;
        }

        public List<Organization> GetOrganization()
        {
            return GetRequest<List<Organization>>("org_auth/organization/");
        }

        public Organization PostOrganizationBody(Organization Organization)
        {
            // Returns the created Organization parsed from the reply. HTTP error statuses throw a
            // WebException instead of returning a code.
            return PostRequestBody("org_auth/organization/", Organization);
        }

        public bool TryPostOrganization(Organization Organization)

        {
            var statusCode = PostRequest("org_auth/organization/", Organization);
            return statusCode == HttpStatusCode.OK;
        }

        public Organization GetOrganization(int id)
        {
            return GetRequest<Organization>($"org_auth/organization/{id}/");
        }

        public bool TryPatchOrganization(int id, Organization organization)
        {
            var statusCode = PatchRequest($"org_auth/organization/{id}/", organization);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryPutOrganization(int id, Organization organization)
        {
            var statusCode = PutRequest($"org_auth/organization/{id}/", organization);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryDeleteOrganization(int id)
        {
            return DeleteRequest<Employee>($"org_auth/organization/{id}/") == HttpStatusCode.OK;
        }

        public bool TryUpdateLicenses(int orgId)
        {
            // new object() serializes to {}, so the POST carries an empty JSON object as its body.
            // Only 200 OK counts as success.
            return PostRequest($"org_auth/organization/{orgId}/update_licenses/", new object()) == HttpStatusCode.OK;
        }

        public List<Server> GetServer()
        {
            return GetRequest<List<Server>>("org_auth/server/");
        }

        public bool TryPostServer(Models.Server server)
        {
            var statusCode = PostRequest("org_auth/server/", server);
            return statusCode == HttpStatusCode.Created;
        }

        public Server GetServer(int id)
        {
            return GetRequest<Server>($"org_auth/server/{id}/");
        }

        public bool TryPutServer(int id, Models.Server server)
        {
            var statusCode = PutRequest($"org_auth/server/{id}/", server);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryPatchServer(int id, Models.Server server)
        {
            var statusCode = PatchRequest($"org_auth/server/{id}/", server);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryDeleteServer(int id)
        {
            return DeleteRequest<Employee>($"org_auth/server/{id}/") == HttpStatusCode.OK;
        }

        public List<OrgUnit> GetOrgUnit()
        {
            return GetRequest<List<OrgUnit>>("org_structure/org_unit/");
        }

        public bool TryPostOrgUnit(OrgUnit orgUnit)
        {
            var statusCode = PostRequest("org_structure/org_unit/", orgUnit);
            return statusCode == HttpStatusCode.OK;
        }

        public OrgUnit GetOrgUnit(int id)
        {
            return GetRequest<OrgUnit>($"org_structure/org_unit/{id}/");
        }

        public bool TryPutOrgUnit(int id, OrgUnit orgUnit)
        {
            var statusCode = PutRequest($"org_structure/org_unit/{id}/", orgUnit);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryPatchOrgUnit(int id, OrgUnit orgUnit)
        {
            var statusCode = PatchRequest($"org_structure/org_unit/{id}/", orgUnit);
            return statusCode == HttpStatusCode.OK;
        }

        public bool TryDeleteOrgUnit(int id)
        {
            return DeleteRequest<Employee>($"org_structure/org_unit/{id}/") == HttpStatusCode.OK;
        }

        public List<Zone> GetZone()
        {
            return GetRequest<List<Zone>>("org_structure/zone/");
        }

        public bool TryPostZone(Zone zone)
        {
            var statusCode = PostRequest("org_structure/zone/", zone);
            return statusCode == HttpStatusCode.OK;
        }

        public Zone GetZone(int id)
        {
            return GetRequest<Zone>($"org_structure/zone/{id}/");
        }

        /// <summary>
        /// Copies the static Headers onto a request and skips entries whose key or value is null or
        /// empty. Each Add sits in its own try, so a header the collection rejects (for example a
        /// restricted one such as Content-Type, which must be set through a property) is dropped
        /// silently while the rest are still added.
        /// </summary>
        private void AddHeaders(HttpWebRequest request)
        {
            foreach (KeyValuePair<string, string> header in Headers)
            {
                try
                {
                    if (string.IsNullOrEmpty(header.Key) || string.IsNullOrEmpty(header.Value))
                    {
                        continue;
                    }
                    request.Headers.Add(header.Key, header.Value);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Exchanges credentials for a Token by posting them as JSON to token/ under ServerAddress.
        /// No Authorization header is sent and no MessageNotify event is raised. Any WebException,
        /// including one for an HTTP error status, reaches the caller unchanged.
        /// </summary>
        public Token Token(TokenUser user)
        {
            HttpWebRequest loginRequest = (HttpWebRequest)WebRequest.Create(new Uri(ServerAddress + "token/"));
            loginRequest.Method = "POST";
            loginRequest.ContentType = "application/json";
            loginRequest.Timeout = _timeout;
            // The anonymous object serializes to {"username":...,"password":...}, the names the
            // token endpoint reads.
            string body = JsonConvert.SerializeObject(new { username = user.Login, password = user.Password });
            byte[] Data = Encoding.UTF8.GetBytes(body);
            // Added before the request stream is opened, because HttpWebRequest refuses header
            // changes once writing the body has begun.
            AddHeaders(loginRequest);
            using (Stream stream = loginRequest.GetRequestStream())
            {
                stream.Write(Data, 0, Data.Length);
            }
            // An HTTP error status (400 and above) throws WebException here with ProtocolError
            // status, so the lines after it run only for a successful reply.
            HttpWebResponse loginSessionId = (HttpWebResponse)loginRequest.GetResponse();
            string response = new StreamReader(loginSessionId.GetResponseStream()).ReadToEnd();
            Token t = JsonConvert.DeserializeObject<Token>(response);
            return t;
        }

        public TokenLicenseResponse TokenByLicense(TokenLicense tokenLicense)
        {
            HttpWebRequest loginRequest = (HttpWebRequest)WebRequest.Create(new Uri(ServerAddress + "token_by_license/"));
            loginRequest.Method = "POST";
            loginRequest.ContentType = "application/json";
            loginRequest.Timeout = _timeout;
            // The anonymous object keeps the source property names, so the JSON keys are Address,
            // Port and Codes. Like Token, this method sends no Authorization header and raises no
            // log event.
            string body = JsonConvert.SerializeObject(new { tokenLicense.Address, tokenLicense.Port, tokenLicense.Codes });
            byte[] Data = Encoding.UTF8.GetBytes(body);
            using (Stream stream = loginRequest.GetRequestStream())
            {
                stream.Write(Data, 0, Data.Length);
            }
            AddHeaders(loginRequest);
            HttpWebResponse loginSessionId = (HttpWebResponse)loginRequest.GetResponse();
            string response = new StreamReader(loginSessionId.GetResponseStream()).ReadToEnd();
            TokenLicenseResponse t = JsonConvert.DeserializeObject<TokenLicenseResponse>(response);
            return t;
        }

        public UserResponse GetUserId(string user)
        {
            // The user string is placed into the path as given, between org_auth/user/ and a
            // closing slash.
            return GetRequest<UserResponse>("org_auth/user/" + user + "/");
        }

        public bool TryDeleteUser(int id)

        {
            return DeleteRequest<UserResponse>($"org_auth/user/{id}/") == HttpStatusCode.OK;
        }

        /// <summary>
        /// Unlike the generic helpers, this sends the caller's token as the raw Authorization
        /// value, with no Bearer prefix, an empty string when the token is null, and no call to
        /// TokenStorage. A WebException, including an HTTP error status, is logged with its status
        /// code and becomes a null result. Other exceptions propagate. The log, which includes the
        /// full request body, is raised in finally either way.
        /// </summary>
        public CreateUser PostСreateUser(CreateUser user, string token)
        {
            StringBuilder logMessage = new StringBuilder($"\n");
            LogMessageType logMessageType = LogMessageType.Info;
            Uri uri = new Uri(ServerAddress + "create_user/");
            HttpWebRequest loginRequest = WebRequest.CreateHttp(uri);
            loginRequest.Method = "POST";
            loginRequest.Timeout = _timeout;
            loginRequest.ContentType = "application/json";
            loginRequest.Headers.Add($"Authorization", token ?? "");
            string body = JsonConvert.SerializeObject(user);
            byte[] data = Encoding.UTF8.GetBytes(body);
            AddHeaders(loginRequest);
            using (Stream stream = loginRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            logMessage.AppendLine("---------------------------------------");
            logMessage.AppendLine("            ****REQUEST****");
            logMessage.AppendLine($"Request method: {loginRequest.Method}");
            logMessage.AppendLine($"Request uri: {loginRequest.RequestUri}");
            logMessage.AppendLine($"Request body: {body}");
            logMessage.AppendLine($"Request timeout: {loginRequest.Timeout}");

            try
            {
                logMessage.AppendLine("          ****RESPONSE****");
                HttpWebResponse webresponse = (HttpWebResponse)loginRequest.GetResponse();
                string response = new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
                logMessage.AppendLine($"response: \n{response}");
                CreateUser t = JsonConvert.DeserializeObject<CreateUser>(response);
                webresponse.Close();
                return t;
            }
            catch (WebException ex)

            {
                // ex.Response is the HttpWebResponse for HTTP error statuses and null when no
                // response arrived, such as on a timeout. In that case the status-code line below
                // is left blank.
                logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
                logMessage.AppendLine($"response status code: \n{(ex?.Response as HttpWebResponse)?.StatusCode}");
                logMessageType = LogMessageType.Error;
                return null;
            }

            catch (Exception ex)
            {
                throw ex;
            }

            finally
            {
                logMessage.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
            }
        }

        /// <summary>
        /// Public generic GET. It resolves methodPath against ServerAddress, attaches a Bearer
        /// token and the static Headers, and parses the reply into T. For example, GetEmployee(7)
        /// requests acl/employee/7/ under ServerAddress. The log records the request details but
        /// not the response body.
        /// </summary>
        public T GetRequest<T>(string methodPath)
        {
            StringBuilder logMessage = new StringBuilder($"\n");
            LogMessageType logMessageType = LogMessageType.Info;
            HttpWebRequest loginRequest = WebRequest.CreateHttp(new Uri(ServerAddress, methodPath));
            loginRequest.Method = "GET";
            loginRequest.ContentType = "application/json";
            loginRequest.Timeout = _timeout;
            // GetToken is called for every request. The header value is "Bearer " followed by
            // whatever GetToken returns for this instance's login and password.
            loginRequest.Headers.Add($"Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));
            AddHeaders(loginRequest);
            logMessage.AppendLine("---------------------------------------");
            logMessage.AppendLine("            ****REQUEST****");
            logMessage.AppendLine($"Request method: {loginRequest.Method}");
            logMessage.AppendLine($"Request uri: {loginRequest.RequestUri}");
            logMessage.AppendLine($"Request timeout: {loginRequest.Timeout}");

            try
            {
                logMessage.AppendLine("          ****RESPONSE****");
                HttpWebResponse webresponse = (HttpWebResponse)loginRequest.GetResponse();
                string response = new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
                // A reply of JSON null yields null for reference types rather than an exception.
                T t = JsonConvert.DeserializeObject<T>(response);
                return t;
            }
            catch (WebException ex)
            {
                logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
                logMessageType = LogMessageType.Error;
                // Every WebException is rethrown, HTTP error statuses included, so a 404 makes
                // methods such as GetEmployee throw rather than return null. The finally block
                // raises the Error log before the exception leaves.
                throw;
            }
            finally
            {
                logMessage.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
            }
        }

        /// <summary>
        /// Private DELETE helper that returns the status code instead of throwing for HTTP errors.
        /// GetResponse throws WebException with ProtocolError for statuses of 400 and above, and
        /// the catch reads the code from ex.Response, so an unknown id yields NotFound. Timeouts,
        /// name-resolution and connection failures carry other Status values and are rethrown. On
        /// success the response body is read and logged.
        /// </summary>
        private HttpStatusCode DeleteRequest<T>(string methodPath)
        {
            StringBuilder logMessage = new StringBuilder($"\n");
            LogMessageType logMessageType = LogMessageType.Info;
            HttpWebRequest loginRequest = WebRequest.CreateHttp(new Uri(ServerAddress, methodPath));
            loginRequest.Method = "DELETE";
            loginRequest.Timeout = _timeout;
            loginRequest.ContentType = "application/json";
            loginRequest.Headers.Add($"Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));
            AddHeaders(loginRequest);
            logMessage.AppendLine("---------------------------------------");
            logMessage.AppendLine("            ****REQUEST****");
            logMessage.AppendLine($"Request method: {loginRequest.Method}");
            logMessage.AppendLine($"Request uri: {loginRequest.RequestUri}");
            logMessage.AppendLine($"Request timeout: {loginRequest.Timeout}");

            try
            {
                logMessage.AppendLine("          ****RESPONSE****");
                HttpWebResponse webresponse = (HttpWebResponse)loginRequest.GetResponse();
                string response = new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
                webresponse.Close();
                logMessage.AppendLine($"response: \n{response}");
                return webresponse.StatusCode;
            }
            catch (WebException ex)
            {
                logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
                logMessageType = LogMessageType.Error;
                // With ProtocolError status, ex.Response holds the HttpWebResponse, so the as-cast
                // yields the server's status code.
                if (ex.Status == WebExceptionStatus.ProtocolError) return (ex.Response as HttpWebResponse).StatusCode;
                throw;
            }
            finally
            {
                logMessage.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
            }
        }

        /// <summary>
        /// Posts body as JSON and returns the reply parsed as the same type T, so request and
        /// response share one model. A null body writes nothing to the request stream, which
        /// FreeLicense uses. As in GetRequest, every WebException is logged and rethrown.
        /// </summary>
        public T PostRequestBody<T>(string methodPath, T body)
        {
            StringBuilder logMessage = new StringBuilder($"\n");
            LogMessageType logMessageType = LogMessageType.Info;
            Uri uri = new Uri(ServerAddress, methodPath);
            HttpWebRequest loginRequest = WebRequest.CreateHttp(uri);
            loginRequest.Method = "POST";
            loginRequest.Timeout = _timeout;
            loginRequest.ContentType = "application/json";
            loginRequest.Headers.Add($"Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));
            AddHeaders(loginRequest);
            logMessage.AppendLine("---------------------------------------");
            logMessage.AppendLine("            ****REQUEST****");
            logMessage.AppendLine($"Request method: {loginRequest.Method}");
            logMessage.AppendLine($"Request uri: {loginRequest.RequestUri}");
            logMessage.AppendLine($"Request timeout: {loginRequest.Timeout}");
            // Only this placeholder is logged. The token itself never appears in the log text.
            logMessage.AppendLine("token: ***");
            // Skipping GetRequestStream for a null body sends the POST with no content at all,
            // instead of the JSON literal null.
            if (body != null)
            {
                string json = JsonConvert.SerializeObject(body);
                byte[] data = Encoding.UTF8.GetBytes(json);
                using (Stream stream = loginRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                logMessage.AppendLine($"Request body: {json}");
            }
            try
            {
                logMessage.AppendLine("          ****RESPONSE****");
                HttpWebResponse webresponse = (HttpWebResponse)loginRequest.GetResponse();
                string response = new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
                T t = JsonConvert.DeserializeObject<T>(response);
                webresponse.Close();
                logMessage.AppendLine($"response: \n{response}");
                return t;
            }
            catch (WebException ex)
            {
                logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
                logMessageType = LogMessageType.Error;
                throw;
            }
            finally
            {
                logMessage.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
            }
        }

        /// <summary>
        /// Builds the request like PostRequestBody but returns the status code. HTTP error statuses
        /// are returned, not thrown, as in DeleteRequest. The body is always serialized, so a null
        /// body is sent as the JSON literal null.
        /// </summary>
        public HttpStatusCode PostRequest<T>(string methodPath, T body)
        {
            StringBuilder logMessage = new StringBuilder($"\n");
            LogMessageType logMessageType = LogMessageType.Info;
            Uri uri = new Uri(ServerAddress, methodPath);
            HttpWebRequest loginRequest = WebRequest.CreateHttp(uri);
            loginRequest.Method = "POST";
            loginRequest.Timeout = _timeout;
            loginRequest.ContentType = "application/json";
            loginRequest.Headers.Add($"Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));
            AddHeaders(loginRequest);
            string json = JsonConvert.SerializeObject(body);
            byte[] data = Encoding.UTF8.GetBytes(json);
            // Serialization and the body write happen before the try. A failure while opening or
            // writing the request stream therefore propagates without a MessageNotify event.
            using (Stream stream = loginRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            logMessage.AppendLine("---------------------------------------");
            logMessage.AppendLine("            ****REQUEST****");
            logMessage.AppendLine($"Request method: {loginRequest.Method}");
            logMessage.AppendLine($"Request uri: {loginRequest.RequestUri}");
            logMessage.AppendLine($"Request timeout: {loginRequest.Timeout}");
            logMessage.AppendLine("token: ***");
            logMessage.AppendLine($"Request body: {json}");
            try
            {
                logMessage.AppendLine("          ****RESPONSE****");
                HttpWebResponse webresponse = (HttpWebResponse)loginRequest.GetResponse();
                string response = new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
                T t = JsonConvert.DeserializeObject<T>(response);
                webresponse.Close();
                logMessage.AppendLine($"response: \n{response}");
                return webresponse.StatusCode;
            }
            catch (WebException ex)
            {
                logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
                logMessageType = LogMessageType.Error;
                if (ex.Status == WebExceptionStatus.ProtocolError) return (ex.Response as HttpWebResponse).StatusCode;
                throw;
            }
            finally
            {
                logMessage.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
            }
        }

        /// <summary>
        /// Same flow as PostRequest but with the PUT verb. It is private, so within this class only
        /// the TryPut methods reach it, and they treat 200 OK as success.
        /// </summary>
        private HttpStatusCode PutRequest<T>(string methodPath, T body)
        {
            StringBuilder logMessage = new StringBuilder($"\n");
            LogMessageType logMessageType = LogMessageType.Info;
            Uri uri = new Uri(ServerAddress, methodPath);
            HttpWebRequest loginRequest = WebRequest.CreateHttp(uri);
            loginRequest.Method = "PUT";
            loginRequest.Timeout = _timeout;
            loginRequest.ContentType = "application/json";
            loginRequest.Headers.Add($"Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));
            string json = JsonConvert.SerializeObject(body);
            byte[] data = Encoding.UTF8.GetBytes(json);
            AddHeaders(loginRequest);
            // The body write also sits outside the try, so connection failures here propagate
            // without a log event.
            using (Stream stream = loginRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            logMessage.AppendLine("---------------------------------------");
            logMessage.AppendLine("            ****REQUEST****");
            logMessage.AppendLine($"Request method: {loginRequest.Method}");
            logMessage.AppendLine($"Request uri: {loginRequest.RequestUri}");
            logMessage.AppendLine($"Request timeout: {loginRequest.Timeout}");
            logMessage.AppendLine("token: ***");
            logMessage.AppendLine($"Request body: {json}");
            try
            {
                logMessage.AppendLine("          ****RESPONSE****");
                HttpWebResponse webresponse = (HttpWebResponse)loginRequest.GetResponse();
                string response = new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
                T t = JsonConvert.DeserializeObject<T>(response);
                webresponse.Close();
                logMessage.AppendLine($"response: \n{response}");
                return webresponse.StatusCode;
            }
            catch (WebException ex)
            {
                logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
                logMessageType = LogMessageType.Error;
                if (ex.Status == WebExceptionStatus.ProtocolError) return (ex.Response as HttpWebResponse).StatusCode;
                throw;
            }
            finally
            {
                logMessage.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
            }
        }

        /// <summary>
        /// Same flow as PutRequest with the PATCH verb, sending the whole serialized model. Its
        /// reply body is logged but not parsed into a model.
        /// </summary>
        private HttpStatusCode PatchRequest<T>(string methodPath, T body)
        {
            StringBuilder logMessage = new StringBuilder($"\n");
            LogMessageType logMessageType = LogMessageType.Info;
            Uri uri = new Uri(ServerAddress, methodPath);
            HttpWebRequest loginRequest = WebRequest.CreateHttp(uri);
            loginRequest.Method = "PATCH";
            loginRequest.Timeout = _timeout;
            loginRequest.ContentType = "application/json";
            loginRequest.Headers.Add($"Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));
            AddHeaders(loginRequest);
            string json = JsonConvert.SerializeObject(body);
            byte[] data = Encoding.UTF8.GetBytes(json);
            using (Stream stream = loginRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            logMessage.AppendLine("---------------------------------------");
            logMessage.AppendLine("            ****REQUEST****");
            logMessage.AppendLine($"Request method: {loginRequest.Method}");
            logMessage.AppendLine($"Request uri: {loginRequest.RequestUri}");
            logMessage.AppendLine($"Request timeout: {loginRequest.Timeout}");
            logMessage.AppendLine("token: ***");
            logMessage.AppendLine($"Request body: {json}");
            try
            {
                logMessage.AppendLine("          ****RESPONSE****");
                HttpWebResponse webresponse = loginRequest.GetResponse() as HttpWebResponse;
                string response = new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
                webresponse.Close();
                logMessage.AppendLine($"response: \n{response}");
                return webresponse.StatusCode;
            }
            catch (WebException ex)
            {
                logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
                logMessageType = LogMessageType.Error;
                // Here too, an HTTP error status comes back as a code, so a TryPatch method
                // returns false, while a failure without a response is rethrown after the finally
                // logs it.
                if (ex.Status == WebExceptionStatus.ProtocolError) return (ex.Response as HttpWebResponse).StatusCode;
                throw;
            }
            finally
            {
                logMessage.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
            }
        }

        /// <summary>
        /// Handler signature for MessageNotify. It receives the multi-line request/response log
        /// text and its level, which this class sets only to Info or Error.
        /// </summary>
        public delegate void _mesHandler(string message, LogMessageType logMessageType);
    }
}
