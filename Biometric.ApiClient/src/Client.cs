/*
 * Wraps a JSON-over-HTTP REST API whose base address comes from the "ServerAddress" configuration
 * value. Each public method builds a URL by appending a resource path to that base. It sends the
 * request through one of four private helpers (GET, POST, PATCH, DELETE) and deserializes the
 * response body with Newtonsoft.Json. Every helper needs Initialize to have run first, because it
 * creates the TokenProvider that supplies the bearer token; without it the helpers throw
 * InvalidOperationException. Each helper also reads the shared timeout and metadata at send time.
 * Paged list endpoints go through GetAllResultParts, which collects every page into a list, or
 * GetResultPartsAsync, which streams items lazily; both request numbered pages until the server
 * reports no next link.
 */
using System.Net;
using System.Text;
using Biometric.ApiClient.Models;
using Biometric.ApiClient.Models.Acl;
using Biometric.ApiClient.Models.DeviceLicense;
using Biometric.ApiClient.Models.OrgStructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace Biometric.ApiClient
{
    /// <summary>
    /// One instance holds the base URL, credentials-backed token provider, timeout and metadata,
    /// and every request helper reads these fields when it runs.
    /// </summary>
    public class Client : IClient
    {
        /// <summary>
        /// Read once in the constructor; paths such as "employee/" are appended with no separator,
        /// so the configured address is expected to end with a slash.
        /// </summary>
        private string _url;
        /// <summary>
        /// Starts as the default zero span until Initialize or SetTimeout assigns it; each request
        /// copies the current value onto its own HttpClient.
        /// </summary>
        private TimeSpan _timeout;
        /// <summary>
        /// Null until Initialize runs; the request helpers and TryGetToken dereference it only
        /// after checking IsInitialized.
        /// </summary>
        private TokenProvider? _tokenProvider;
        private ILogger<IClient> _logger;

        /// <summary>
        /// Set to true only by Initialize; every request helper and TryGetToken checks it before
        /// touching _tokenProvider.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Defaults to "Undefined" for each field; SetMetadata mutates this same object, and it is
        /// passed to AddMetadataToClient on every request, so changes apply to all later calls.
        /// </summary>
        private ApiClientMetadata _metadata = new ApiClientMetadata
        {
            TerminalId = "Undefined",
            TerminalGroupId = "Undefined",
            ApplicationVersion = "Undefined",
            WindowsUser = "Undefined",
            Hostname = "Undefined",
        };

        /// <summary>
        /// Construction fails when the "ServerAddress" value is null; an empty value is accepted
        /// and only shows up as a bad URI later. The client is not usable until Initialize is
        /// called.
        /// </summary>
        public Client(ILogger<IClient> logger, IConfiguration configuration)
        {
            _logger = logger;
            IsInitialized = false;
            _url = configuration.GetSection("ServerAddress").Value ?? throw new ArgumentNullException("Biometric server address are null or empty!");

            _logger.LogInformation("Api client created");
        }

        /// <summary>
        /// Must be called before any API method. The token provider receives the timeout by value,
        /// so a later SetTimeout changes only the request timeout and not the provider's. Calling
        /// this again replaces the provider with one for the new credentials.
        /// </summary>
        public void Initialize(string login, string password, TimeSpan timeout)
        {
            _timeout = timeout;
            _tokenProvider = new TokenProvider(_url, login, password, _timeout);
            IsInitialized = true;
            _logger.LogInformation("Initialized IClient");
        }

        /// <summary>
        /// The callback receives the live metadata object rather than a copy, so whatever it sets
        /// is sent with every subsequent request.
        /// </summary>
        public void SetMetadata(Action<ApiClientMetadata> options)
        {
            options.Invoke(_metadata);
        }

        /// <summary>
        /// Takes effect on the next request, because each helper builds a fresh HttpClient and
        /// assigns this value to it.
        /// </summary>
        public void SetTimeout(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        #region Attendance
        /// <summary>
        /// Returns a lazy stream: no request is sent, and the initialization check is not run,
        /// until the caller starts enumerating.
        /// </summary>
        public IAsyncEnumerable<AttendanceModel> GetAttendancesPartialAsync(bool includeDeleted)
        {
            string strContent = $"{_url}personalshift/";
            return GetResultPartsAsync<AttendanceModel>(strContent, GetRequestAsync, includeDeleted);
        }

        /// <summary>
        /// The returned model is the server's response body, not the object passed in, so
        /// server-assigned fields such as the id come from there.
        /// </summary>
        public async Task<AttendanceModel> PostAttendanceAsync(AttendanceModel attendance)
        {
            string requestUri = _url + "personalshift/";
            string stringJson = await PostRequestAsync(requestUri, attendance);
            return JsonConvert.DeserializeObject<AttendanceModel>(stringJson);
        }

        /// <summary>
        /// The id travels in the path, separate from the model, so the model's own id field does
        /// not pick the record.
        /// </summary>
        public async Task<AttendanceModel> PatchAttendanceAsync(int attendanceId, AttendanceModel attendance)
        {
            string requestUri = $"{_url}personalshift/{attendanceId}/";
            string stringJson = await PatchRequestAsync(requestUri, attendance);
            return JsonConvert.DeserializeObject<AttendanceModel>(stringJson);
        }
        #endregion

        /* Employee */

        #region Employees
        public IAsyncEnumerable<EmployeeModel>? GetEmployeesPartialAsync(bool includeDeleted = false)
        {
            // Same lazy paging as the other Partial methods: pages are fetched one at a time as
            // the caller enumerates.
            string strContent = $"{_url}employee/";
            return GetResultPartsAsync<EmployeeModel>(strContent, GetRequestAsync, includeDeleted);
        }

        public async Task<List<EmployeeModel>> GetEmployeesAsync(bool includeDeleted = false)
        {
            // Fetches every page before returning, so the whole result set is held in memory at
            // once.
            string requestUri = _url + "employee/";
            return await GetAllResultParts<EmployeeModel>(requestUri, GetRequestAsync, includeDeleted);
        }
        #endregion

        /* Faces */
        #region Faces

        public IAsyncEnumerable<FaceModel> GetFacesPartialAsync(bool includeDeleted = false)
        {
            string strContent = $"{_url}face/";
            return GetResultPartsAsync<FaceModel>(strContent, GetRequestAsync, includeDeleted);
        }

        public async Task<List<FaceModel>> GetFacesAsync(bool includeDeleted = false)
        {
            string requestUri = _url + "face/";
            return await GetAllResultParts<FaceModel>(requestUri, GetRequestAsync, includeDeleted);
        }

        public async Task<FaceModel?> GetFaceAsync(int id, bool includeDeleted = false)
        {
            // A bool interpolates as "True" or "False". For example, id 5 with the default gives
            // "face/5/?includeDeleted=False" appended to the base URL.
            string requestUri = $"{_url}face/{id}/?includeDeleted={includeDeleted}";

            string response = await GetRequestAsync(requestUri);
            return JsonConvert.DeserializeObject<FaceModel>(response);
        }

        public async Task<List<int>> GetDeletedFaceIdsList()
        {
            string requestUri = _url + "face/deleted_list_ids/";
            string response = await GetRequestAsync(requestUri);

            // A body that deserializes to null, such as the literal "null", yields an empty list
            // instead of null.
            var ids = JsonConvert.DeserializeObject<List<int>>(response) ?? new();
            return ids;
        }

        public async Task<FaceModel> PostFaceAsync(FaceModel face)
        {
            string requestUri = _url + "face/";
            string stringJson = await PostRequestAsync(requestUri, face);
            return JsonConvert.DeserializeObject<FaceModel>(stringJson);
        }

        public async Task<FaceModel?> PatchFaceAsync(FaceModel face)
        {
            // Always sends includeDeleted=true whatever the record's state, and takes the id from
            // the model.
            string requestUri = $"{_url}face/{face.Id}/?includeDeleted=true";
            string stringJson = await PatchRequestAsync(requestUri, face);
            return JsonConvert.DeserializeObject<FaceModel>(stringJson);
        }

        public async Task<bool> DeleteFaceAsync(FaceModel face)
        {
            // Returns a bool instead of throwing on an HTTP error status; see DeleteRequestAsync
            // for which statuses count as success.
            string requestUri = $"{_url}face/{face.Id}/";
            return await DeleteRequestAsync(requestUri);
        }
        #endregion

        /* Fingerprints */
        #region Fingerprints
        public IAsyncEnumerable<FingerprintModel> GetFingerprintsPartialAsync(bool includeDeleted = false)
        {
            // Fingerprint methods follow the same URL and paging pattern as the face methods,
            // under "finger/".
            string strContent = $"{_url}finger/";
            return GetResultPartsAsync<FingerprintModel>(strContent, GetRequestAsync, includeDeleted);
        }

        public async Task<List<FingerprintModel>> GetFingerprintsAsync(bool includeDeleted = false)
        {
            string requestUri = $"{_url}finger/";
            return await GetAllResultParts<FingerprintModel>(requestUri, GetRequestAsync, includeDeleted);
        }

        public async Task<FingerprintModel?> GetFingerprintAsync(int id, bool includeDeleted = false)
        {
            // Like GetFaceAsync, the flag goes into the query as "True" or "False".
            string requestUri = $"{_url}finger/{id}/?includeDeleted={includeDeleted}";

            string response = await GetRequestAsync(requestUri);
            return JsonConvert.DeserializeObject<FingerprintModel>(response);
        }

        public async Task<List<int>> GetDeletedFingerprintIdsList()
        {
            string requestUri = $"{_url}finger/deleted_list_ids/";
            string response = await GetRequestAsync(requestUri);

            // Falls back to an empty list when the response deserializes to null.
            var ids = JsonConvert.DeserializeObject<List<int>>(response) ?? new();
            return ids;
        }

        public async Task<FingerprintModel> PostFingerprintAsync(FingerprintModel fingerprint)
        {
            string requestUri = $"{_url}finger/";
            string stringJson = await PostRequestAsync(requestUri, fingerprint);
            return JsonConvert.DeserializeObject<FingerprintModel>(stringJson);
        }

        public async Task<FingerprintModel?> PatchFingerprintAsync(FingerprintModel fingerprint)
        {
            // Like PatchFaceAsync, always requests includeDeleted=true and uses the model's Id in
            // the path.
            string requestUri = $"{_url}finger/{fingerprint.Id}/?includeDeleted=true";
            string stringJson = await PatchRequestAsync(requestUri, fingerprint);
            return JsonConvert.DeserializeObject<FingerprintModel>(stringJson);
        }

        public async Task<bool> DeleteFingerprintAsync(FingerprintModel fingerprint)
        {
            // A 404 from the server still yields true here.
            string requestUri = $"{_url}finger/{fingerprint.Id}/";
            return await DeleteRequestAsync(requestUri);
        }
        #endregion

        /* UnconfirmedFaces */

        #region UnconfirmedFaces
        public IAsyncEnumerable<UnconfirmedFaceModel> GetUnconfirmedFacesPartialAsync(bool includeDeleted = false)
        {
            // Lazily streamed; the requests happen during enumeration.
            string strContent = $"{_url}unconfirmed_face/";
            return GetResultPartsAsync<UnconfirmedFaceModel>(strContent, GetRequestAsync, includeDeleted);
        }

        public async Task<List<UnconfirmedFaceModel>> GetUnconfirmedFacesAsync(bool includeDeleted = false)
        {
            string requestUri = $"{_url}unconfirmed_face/";
            return await GetAllResultParts<UnconfirmedFaceModel>(requestUri, GetRequestAsync, includeDeleted);
        }

        public async Task<UnconfirmedFaceModel?> PatchUnconfirmedFaceAsync(int id, UnconfirmedFaceModel unconfirmedFace)
        {
            // The id comes from the parameter, not from the model being sent.
            string requestUri = $"{_url}unconfirmed_face/{id}/";
            string stringJson = await PatchRequestAsync(requestUri, unconfirmedFace);
            return JsonConvert.DeserializeObject<UnconfirmedFaceModel>(stringJson);
        }
        #endregion

        /* Role */
        #region Roles
        public async Task<List<RoleModel>> GetRolesAsync(bool includeDeleted = false)
        {
            string requestUri = $"{_url}role/";

            // Follows page links until the last page and returns the combined list.
            return await GetAllResultParts<RoleModel>(requestUri, GetRequestAsync, includeDeleted);
        }
        #endregion

        /* AccessRight */
        #region AccessRight

        public async Task<List<AccessRightModel>> GetAccessRightsAsync()
        {
            // Not paged: the whole body is parsed as a plain JSON array, and the result is null if
            // the body is "null".
            string requestUri = $"{_url}access_rights/";
            string stringJson = await GetRequestAsync(requestUri);
            return JsonConvert.DeserializeObject<List<AccessRightModel>>(stringJson);
        }
        #endregion

        /* Controller */
        #region Controller
        public async Task<List<ControllerModel>> GetControllersAsync(bool includeDeleted = false)
        {
            string requestUri = $"{_url}controller/";
            // All controller pages are gathered into one list before returning.
            return await GetAllResultParts<ControllerModel>(requestUri, GetRequestAsync, includeDeleted);
        }

        public async Task<ControllerModel> PostControllerAsync(ControllerModel controller)
        {
            string requestUri = $"{_url}controller/";
            string stringJson = await PostRequestAsync(requestUri, controller);
            return JsonConvert.DeserializeObject<ControllerModel>(stringJson);
        }

        public async Task<ControllerModel> PatchControllerAsync(ControllerModel controller)
        {
            string requestUri = $"{_url}controller/{controller.Id}/";
            string stringJson = await PatchRequestAsync(requestUri, controller);
            return JsonConvert.DeserializeObject<ControllerModel>(stringJson);
        }

        public async Task<bool> DeleteController(int id)
        {
            // Returns false on error statuses other than 404 rather than throwing.
            string requestUri = $"{_url}controller/{id}/";
            return await DeleteRequestAsync(requestUri);
        }

        #endregion


    /* DeviceLicense */
        #region DeviceLicense

        public async Task<List<DeviceLicenseModel>> GetLicensesAsync()
        {
            string requestUri = $"{_url}license/";
            // Always requests includeDeleted=False; there is no parameter to change it.
            return await GetAllResultParts<DeviceLicenseModel>(requestUri, GetRequestAsync, false);
        }

        public async Task TakeLicenseForController(int controllerId)
        {
            // Posts a bare object, which serializes as "{}". The response body is discarded, but
            // an error status still surfaces through PostRequestAsync.
            string requestUri = $"{_url}controller/{controllerId}/take_license/";
            await PostRequestAsync(requestUri, new());
        }

        public async Task<ControllerModel> FreeLicenseByController(int controllerId)
        {
            string requestUri = $"{_url}controller/{controllerId}/free_license/";
            // Same empty-body POST as taking a license, but this one returns the controller as the
            // server sends it back.
            string stringJson = await PostRequestAsync(requestUri, new());
            return JsonConvert.DeserializeObject<ControllerModel>(stringJson);
        }

        #endregion

        /* ControllerGroup */

        #region ControllerGroup

        public async Task<ControllerGroupModel> PostControllerGroupAsync(ControllerGroupModel controllerGroup)
        {
            // Returns the group as created by the server.
            string requestUri = $"{_url}controller_group/";
            string stringJson = await PostRequestAsync(requestUri, controllerGroup);
            return JsonConvert.DeserializeObject<ControllerGroupModel>(stringJson);
        }

        public async Task<ControllerGroupModel> PatchControllerGroupAsync(ControllerGroupModel controllerGroup)
        {
            // The target record is chosen by the model's Id in the path.
            string requestUri = $"{_url}controller_group/{controllerGroup.Id}/";
            string stringJson = await PatchRequestAsync(requestUri, controllerGroup);
            return JsonConvert.DeserializeObject<ControllerGroupModel>(stringJson);
        }

        public async Task<bool> DeleteControllerGroupAsync(int id)
        {
            // A 404 counts as success, like the other deletes.
            string requestUri = $"{_url}controller_group/{id}/";
            return await DeleteRequestAsync(requestUri);
        }

        #endregion

        /* Organization */
        #region Organization
        public IAsyncEnumerable<OrganizationModel>? GetOrganizationsPartialAsync()
        {
            // Always sends includeDeleted=False and streams the results page by page.
            string strContent = $"{_url}organization/";
            return GetResultPartsAsync<OrganizationModel>(strContent, GetRequestAsync, false);
        }

        public async Task<OrganizationModel?> GetOrganizationAsync(int id)
        {
            // Not paged; reads a single organization by id.
            string requestUri = $"{_url}organization/{id}/";
            string stringJson = await GetRequestAsync(requestUri);
            return JsonConvert.DeserializeObject<OrganizationModel>(stringJson);
        }

        #endregion

        /* OrganizationSetting */
        #region OrganizationSettings
        public async Task<OrganizationSettingModel?> GetOrganizationSettingsAsync()
        {
            // Takes no id, so the server decides which organization's settings are returned.
            string requestUri = $"{_url}organization/get_settings/";
            string stringJson = await GetRequestAsync(requestUri);
            return JsonConvert.DeserializeObject<OrganizationSettingModel>(stringJson);
        }

        public async Task<SettingModel?> GetSettingsAsync(int id)
        {
            // Reads a single setting record by id from a different path than the
            // organization-level settings above.
            string requestUri = $"{_url}organization_settings/{id}/";
            string stringJson = await GetRequestAsync(requestUri);
            return JsonConvert.DeserializeObject<SettingModel>(stringJson);
        }

        public async Task<SettingModel> PostSettingsAsync(int orgSettingsGroupId, SettingModel settingModel)
        {
            string requestUri = $"{_url}organization_settings/";
            // An anonymous object is used so the group id can be sent alongside the setting.
            // Newtonsoft writes the property names as written: ID, Name, Value, OrgSettingsGroup.
            var postSettingsObj = new
            {
                ID = settingModel.Id,
                Name = settingModel.Name,
                Value = settingModel.Value,
                OrgSettingsGroup = orgSettingsGroupId
            };
            string stringJson = await PostRequestAsync(requestUri, postSettingsObj);
            return JsonConvert.DeserializeObject<SettingModel>(stringJson);
        }

        public async Task<SettingModel> PatchSettingsAsync(int orgSettingsGroupId, SettingModel settingModel)
        {
            string requestUri = $"{_url}organization_settings/{settingModel.Id}/";
            // Same payload shape as the POST; the id appears both in the path and in the body.
            var patchSettingsObj = new
            {
                ID = settingModel.Id,
                Name = settingModel.Name,
                Value = settingModel.Value,
                OrgSettingsGroup = orgSettingsGroupId
            };
            string stringJson = await PatchRequestAsync(requestUri, patchSettingsObj);
            return JsonConvert.DeserializeObject<SettingModel>(stringJson);
        }
        #endregion

        /* TerminalGroup */
        #region TerminalGroup
        public IAsyncEnumerable<TerminalGroupModel>? GetTreminalGroupsAsync(bool includeDeleted = false)
        {
            // Despite the Async name, returns a lazy stream whose requests run during enumeration,
            // under "terminal_group/group/".
            string strContent = $"{_url}terminal_group/group/";
            return GetResultPartsAsync<TerminalGroupModel>(strContent, GetRequestAsync, includeDeleted);
        }
        #endregion

        /* Terminal */
        #region Terminal

        public IAsyncEnumerable<TerminalModel>? GetTerminalsAsync()
        {
            // Always streams with includeDeleted=False.
            string strContent = $"{_url}terminal_group/terminal/";
            return GetResultPartsAsync<TerminalModel>(strContent, GetRequestAsync, false);
        }

        public async Task<TerminalModel?> PostTerminalAsync(TerminalModel terminalModel)
        {
            string requestUri = $"{_url}terminal_group/terminal/";
            string stringJson = await PostRequestAsync(requestUri, terminalModel);
            return JsonConvert.DeserializeObject<TerminalModel>(stringJson);
        }
        #endregion

        /* TerminalGroupSetting */
        #region TerminalSetting
        public async Task<TerminalGroupSettingModel?> GetTerminalGroupSettingsAsync(int terminalGropupId)
        {
            // The group id is embedded in the path before "get_settings/".
            string requestUri = $"{_url}terminal_group/group/{terminalGropupId}/get_settings/";
            string stringJson = await GetRequestAsync(requestUri);
            return JsonConvert.DeserializeObject<TerminalGroupSettingModel>(stringJson);
        }

        public async Task<TerminalGroupSettingItemModel> PostTerminalGroupSettingsAsync(TerminalGroupSettingItemModel model)
        {
            // Settings items are created under "terminal_group/settings/", separate from the group
            // path used for reading them.
            string requestUri = $"{_url}terminal_group/settings/";
            string stringJson = await PostRequestAsync(requestUri, model);
            return JsonConvert.DeserializeObject<TerminalGroupSettingItemModel>(stringJson);
        }

        public async Task<TerminalGroupSettingItemModel> PatchTerminalGroupSettingsAsync(TerminalGroupSettingItemModel model)
        {
            // The item is addressed by the model's Id.
            string requestUri = $"{_url}terminal_group/settings/{model.Id}/";
            string stringJson = await PatchRequestAsync(requestUri, model);
            return JsonConvert.DeserializeObject<TerminalGroupSettingItemModel>(stringJson);
        }
        #endregion

        /* EventLog */
        #region EventLog
        public async Task<EventLogModel> PostEventLogAsync(EventLogModel eventLog)
        {
            // Returns the log entry as echoed back by the server.
            string requestUri = $"{_url}eventlog/";
            string stringJson = await PostRequestAsync(requestUri, eventLog);
            return JsonConvert.DeserializeObject<EventLogModel>(stringJson);
        }
        #endregion

        /// <summary>
        /// Throws rather than returning false when Initialize has not run. It returns true only
        /// when a token comes back with a non-empty Access value, and any exception from the
        /// provider propagates.
        /// </summary>
        public async Task<bool> TryGetToken()
        {
            if (!IsInitialized)
                throw new InvalidOperationException("IClient was not initialized!");

            var token = await _tokenProvider.GetToken();
            return token != null && !string.IsNullOrEmpty(token.Access);
        }
        /// <summary>
        /// Collects all pages into one list by requesting page 1, 2, 3 and so on until a page's
        /// NextLink is null. For example, if page 3 has a null NextLink, exactly three requests are
        /// made.
        /// </summary>
        private async Task<List<T>> GetAllResultParts<T>(string baseRequestUri, Func<string, Task<string>> action, bool includeDeleted = false)
        {
            int count = 1;
            var result = new List<T>();
            bool isNextLinkAvaible;
            do
            {
                // Appends the query itself, so baseRequestUri must not already carry a query
                // string. The first request ends in "?includeDeleted=False&page=1" by default.
                string responseString = await action($"{baseRequestUri}?includeDeleted={includeDeleted}&page={count}");
                var parsedResponse = JsonConvert.DeserializeObject<PartialResult<T>>(responseString);

                // An unparsable or "null" body stops the whole collection with an exception,
                // discarding pages already read.
                if (parsedResponse == null)
                    throw new NullReferenceException("Failed to parse response");

                result.AddRange(parsedResponse.Results);
                // Only whether NextLink is present matters; the URL it holds is never followed,
                // and the local counter decides the next page.
                isNextLinkAvaible = parsedResponse.NextLink != null;
                count++;

            } while (isNextLinkAvaible);

            return result;
        }

        /// <summary>
        /// Streaming counterpart of GetAllResultParts: a page is requested only after the consumer
        /// has taken every item of the previous one. Stopping enumeration early means later pages
        /// are never fetched, and request errors surface during enumeration rather than at the
        /// call.
        /// </summary>
        private async IAsyncEnumerable<T> GetResultPartsAsync<T>(string baseRequestUri, Func<string, Task<string>> action, bool includeDeleted = false)
        {
            int count = 1;
            bool isNextLinkAvaible;
            do
            {
                string responseString = await action($"{baseRequestUri}?includeDeleted={includeDeleted}&page={count}");
                var parsedResponse = JsonConvert.DeserializeObject<PartialResult<T>>(responseString);

                if (parsedResponse == null)
                    throw new NullReferenceException("Failed to parse response");

                // Items are yielded in the server's order, page after page.
                foreach (var result in parsedResponse.Results)
                {
                    yield return result;
                }

                isNextLinkAvaible = parsedResponse.NextLink != null;
                count++;

            } while (isNextLinkAvaible);
        }

        /// <summary>
        /// Each call creates and disposes its own HttpClient, with a fresh token, the current
        /// timeout and the current metadata.
        /// </summary>
        private async Task<string> GetRequestAsync(string requestUri)
        {
            if (!IsInitialized)
                throw new InvalidOperationException("IClient was not initialized!");

            using var httpClient = new HttpClient();

            // The token is fetched on every request, so any caching or refresh is left to the
            // provider.
            var token = await _tokenProvider.GetToken();
            // A null Access value is replaced so the header can still be built.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Access ?? "");
            httpClient.BaseAddress = new Uri(requestUri);
            httpClient.Timeout = _timeout;

            httpClient.AddMetadataToClient(_metadata);
            _logger.LogDebug($"url {requestUri}");

            // Gives three attempts in total, retrying only on TaskCanceledException, which
            // HttpClient raises on timeout. For example, if attempts 1 and 2 time out, each is
            // logged and retried; a third timeout is rethrown. Other failures, such as an
            // HttpRequestException, propagate on the first attempt.
            int retryCount = 0;
            HttpResponseMessage response;
            while (true)
            {
                retryCount++;
                // A new request message is created on each attempt because HttpClient refuses to
                // send the same message twice.
                using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

                try
                {
                    response = await httpClient.SendAsync(request);
                    break;
                }
                catch (TaskCanceledException ex)
                {
                    _logger.LogError(ex, $"Request timeout error, retry: {retryCount}");
                    if (retryCount >= 3)
                        throw;
                }
            }

            _logger.LogDebug($"StatusCode: {response.StatusCode}");
            // The status check runs before the body is read, so callers only parse bodies from
            // responses that passed it.
            await response.ThrowIfNotSuccsessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Unlike GET, there is no retry. Any failure while sending or checking the status is
        /// logged and rethrown unchanged.
        /// </summary>
        private async Task<string> PostRequestAsync(string requestUri, object objectToPost)
        {
            if (!IsInitialized)
                throw new InvalidOperationException("IClient was not initialized!");

            using var httpClient = new HttpClient();

            var token = await _tokenProvider.GetToken();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Access ?? "");
            httpClient.BaseAddress = new Uri(requestUri);
            httpClient.Timeout = _timeout;

            httpClient.AddMetadataToClient(_metadata);
            // The payload is serialized once for this log line and again for the request content
            // below, so both show the same JSON.
            _logger.LogDebug($"post {requestUri}, entity {JsonConvert.SerializeObject(objectToPost)}");

            using var request = new HttpRequestMessage(HttpMethod.Post, requestUri);
            request.Content = new StringContent(JsonConvert.SerializeObject(objectToPost), Encoding.UTF8, "application/json");
            // Reading the StringContent here does not consume it, because its content is held in
            // memory, so the same body is still sent afterwards.
            _logger.LogDebug($"Post request: {await request.Content.ReadAsStringAsync()}");

            HttpResponseMessage response;
            try
            {
                response = await httpClient.SendAsync(request);
                _logger.LogDebug($"StatusCode: {response.StatusCode}");
                await response.ThrowIfNotSuccsessStatusCode();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred when executing the request:");
                throw;
            }

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Mirrors PostRequestAsync with the PATCH verb: no retry, failures logged then rethrown.
        /// </summary>
        private async Task<string> PatchRequestAsync(string requestUri, object objectToPatch)
        {
            if (!IsInitialized)
                throw new InvalidOperationException("IClient was not initialized!");

            using var httpClient = new HttpClient();

            var token = await _tokenProvider.GetToken();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Access ?? "");
            httpClient.BaseAddress = new Uri(requestUri);
            httpClient.Timeout = _timeout;

            httpClient.AddMetadataToClient(_metadata);
            _logger.LogDebug($"patch {requestUri}, entity {JsonConvert.SerializeObject(objectToPatch)}");

            HttpResponseMessage response;
            using var request = new HttpRequestMessage(HttpMethod.Patch, requestUri);
            // Sent as UTF-8 JSON, the same encoding and media type as POST.
            request.Content = new StringContent(JsonConvert.SerializeObject(objectToPatch), Encoding.UTF8, "application/json");
            try
            {
                response = await httpClient.SendAsync(request);
                _logger.LogDebug($"StatusCode: {response.StatusCode}");
                await response.ThrowIfNotSuccsessStatusCode();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred when executing the request:");
                throw;
            }

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Does not throw on HTTP error statuses. It returns true for any success status or 404, so
        /// deleting a record that is already gone still reports success; other statuses return
        /// false. Network errors and timeouts still throw, since nothing here catches them.
        /// </summary>
        private async Task<bool> DeleteRequestAsync(string requestUri)
        {
            if (!IsInitialized)
                throw new InvalidOperationException("IClient was not initialized!");

            using var httpClient = new HttpClient();

            var token = await _tokenProvider.GetToken();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Access ?? "");
            httpClient.BaseAddress = new Uri(requestUri);
            httpClient.Timeout = _timeout;

            httpClient.AddMetadataToClient(_metadata);
            _logger.LogDebug($"delete {requestUri}");

            using var request = new HttpRequestMessage(HttpMethod.Delete, requestUri);
            var response = await httpClient.SendAsync(request);
            _logger.LogDebug($"StatusCode: {response.StatusCode}");
            // On a failure status the response body is logged at debug level only, and the caller
            // receives just false.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogDebug($"content: {await response.Content.ReadAsStringAsync()}");
            }

            return response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound;
        }
    }
}
