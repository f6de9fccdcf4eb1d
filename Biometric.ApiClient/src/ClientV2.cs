/*
 * Wraps a versioned REST API in typed async methods over one shared HttpClient whose base address
 * the constructor sets. Most calls build a relative path, send JSON with the System.Net.Http.Json
 * helpers, and check the status with ThrowIfNotSuccsessStatusCode, or rely on GetFromJsonAsync,
 * which throws on a failed status itself. They then deserialize the body and throw when it comes
 * back as JSON null. Collections are read page by page through async iterators that follow the
 * server's next value, and the list-returning methods drain those iterators. Initialize must run
 * before TryGetToken can return true, and SetTimeout and SetMetadata change the shared client for
 * every later request.
 */
using Biometric.ApiClient.Models;
using Biometric.ApiClient.Models.Acl;
using Biometric.ApiClient.Models.DeviceLicense;
using Biometric.ApiClient.Models.OrgStructure;
using Biometric.Core;
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;

namespace Biometric.ApiClient;

/// <summary>
/// The only per-instance state beyond the shared client is the token provider. Every endpoint
/// method uses the same _client, so whatever the constructor, SetTimeout or SetMetadata do to it
/// applies to all of them.
/// </summary>
public class Client : IClient
{
    /// <summary>
    /// Kept separately because Initialize passes its string form to the token provider.
    /// </summary>
    private readonly Uri _baseUri;
    private readonly HttpClient _client;

    /// <summary>
    /// Null until Initialize runs; IsInitialized and TryGetToken only test whether it is set.
    /// </summary>
    private TokenProvider? _tokenProvider;

    public bool IsInitialized { get { return _tokenProvider is not null; } }

	/// <summary>
	/// Writes BaseAddress onto the caller's HttpClient, so that instance changes for anyone else
	/// holding it. HttpClient throws InvalidOperationException here if the instance has already
	/// sent a request. The relative paths below begin with a slash, so they resolve against the
	/// host root of this address.
	/// </summary>
	public Client(Uri baseUri, HttpClient client)
    {
        _baseUri = baseUri ?? throw new ArgumentNullException(nameof(baseUri));
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _client.BaseAddress = _baseUri;
    }

    /// <summary>
    /// Returns false, with no network call, before Initialize has run. After that it forces
    /// GetToken, which reuses an unexpired cached token or posts the credentials again. A login
    /// failure surfaces as an exception, never as false.
    /// </summary>
    public async Task<bool> TryGetToken()
    {
        if(_tokenProvider is null)
            return false;

        await _tokenProvider.GetToken();
        return true;
    }

    /// <summary>
    /// ThrowIfNullOrEmpty throws ArgumentNullException for null and ArgumentException for an empty
    /// string. A second call replaces the provider and drops its cached token, so the next GetToken
    /// logs in again. The timeout passed here governs only the token requests, not _client.
    /// </summary>
    public void Initialize(string? login, string? password, TimeSpan timeout)
    {
		ArgumentException.ThrowIfNullOrEmpty(login);
		ArgumentException.ThrowIfNullOrEmpty(password);
		_tokenProvider = new TokenProvider(_baseUri.ToString(), login, password, timeout);
	}

	/// <summary>
	/// HttpClient rejects a Timeout change with InvalidOperationException once it has started a
	/// request, so call this before the first API call on the shared client.
	/// </summary>
	public void SetTimeout(TimeSpan timeout)
	{
		_client.Timeout = timeout;
	}

	/// <summary>
	/// The caller fills a fresh ApiClientMetadata through the callback, and its values become
	/// default headers sent with every later request. DefaultRequestHeaders.Add appends, so a
	/// second call adds another value to each header instead of replacing it.
	/// </summary>
	public void SetMetadata(Action<ApiClientMetadata> options)
	{
		var metadata = new ApiClientMetadata();
		options.Invoke(metadata);
		_client.AddMetadataToClient(metadata);
	}

	/// <summary>
	/// Posts a new attendance and returns the record deserialized from the response. A failed
	/// status throws with the body text, and a body of JSON null throws NullReferenceException.
	/// </summary>
	public async Task<AttendanceModel> PostAttendanceAsync(AttendanceModel attendance)
    {
		// Leaves the shared client open, so the same client can send further requests afterwards.
        {
            var response = await _client.PostAsJsonAsync("/v2/attendance/", attendance);
            await response.ThrowIfNotSuccsessStatusCode();
            return await response.Content.ReadFromJsonAsync<AttendanceModel>() ?? throw new NullReferenceException();
        }
    }

    /// <summary>
    /// The record is addressed by the attendanceId argument, not by any id inside the model.
    /// </summary>
    public async Task<AttendanceModel> PatchAttendanceAsync(int attendanceId, AttendanceModel attendance)
    {
        {
            var response = await _client.PatchAsJsonAsync($"/v2/attendance/{attendanceId}/", attendance);
            await response.ThrowIfNotSuccsessStatusCode();
            return await response.Content.ReadFromJsonAsync<AttendanceModel>() ?? throw new NullReferenceException();
        }
    }

	/// <summary>
	/// Yields attendances lazily, page by page. A new page is requested only when the consumer
	/// reads past the items already fetched, and stopping the enumeration sends no further
	/// requests.
	/// </summary>
	public async IAsyncEnumerable<AttendanceModel> GetAttendancesPartialAsync(bool includeDeleted)
	{
        // Empty means the first page, so no paging suffix is added on the first pass.
        var nextPage = string.Empty;
        var isLast = false;

        while (!isLast)
        {
            var query = includeDeleted ? "/v2/attendance/?include_deleted=true" : "/v2/attendance/";

            // With include_deleted off the base query has no question mark, so the appended next
            // link follows a question mark instead of an ampersand.
            if (!string.IsNullOrEmpty(nextPage))
                query += includeDeleted ? $"&{nextPage}" : $"?{nextPage}";

            // GetFromJsonAsync throws HttpRequestException on a failed status, so the checks below
            // see only successful pages. A body of JSON null, or a page without results, throws a
            // plain Exception.
            var response = await _client.GetFromJsonAsync<PartialResult<AttendanceModel>>(query);

            if (response is null)
                throw new Exception(nameof(response));

            if (response.Results is null)
                throw new Exception(nameof(response.Results));

			// The next value is saved before yielding, so the last page's items are still
			// returned. A page with no items but a next value simply moves on to the following
			// page.
			nextPage = response.NextLink;
			isLast = String.IsNullOrEmpty(response.NextLink);

            foreach (var attendance in response.Results)
                yield return attendance;
		}
    }

    /// <summary>
    /// Same paging loop as attendances, against the employees endpoint, with includeDeleted
    /// defaulting to false.
    /// </summary>
    public async IAsyncEnumerable<EmployeeModel> GetEmployeesPartialAsync(bool includeDeleted = false)
    {
        var nextPage = string.Empty;
        var isLast = false;

		while (!isLast)
        {
            var query = includeDeleted ? "/v2/employees/?include_deleted=true" : "/v2/employees/";

            // Example: with includeDeleted true and a next value of page=2 the request is
            // /v2/employees/?include_deleted=true&page=2, and with it false the request is
            // /v2/employees/?page=2. The value is appended unchanged.
            if (!string.IsNullOrEmpty(nextPage))
                query += includeDeleted ? $"&{nextPage}" : $"?{nextPage}";

			var response = await _client.GetFromJsonAsync<PartialResult<EmployeeModel>>(query);

			if (response is null)
				throw new Exception(nameof(response));

			if (response.Results is null)
				throw new Exception(nameof(response.Results));

			nextPage = response.NextLink;
			isLast = String.IsNullOrEmpty(response.NextLink);

            foreach (var emp in response.Results)
                yield return emp;
        }
    }

    /// <summary>
    /// Drains the stream into one list, so every page is fetched before this returns, and an error
    /// on any page discards the items read so far.
    /// </summary>
    public async Task<List<EmployeeModel>> GetEmployeesAsync(bool includeDeleted = false)
    {
        var result = new List<EmployeeModel>();
        await foreach (var employee in GetEmployeesPartialAsync(includeDeleted))
            result.Add(employee);
        return result;
    }

    /// <summary>
    /// Pages through faces with the same loop and query rules as employees.
    /// </summary>
    public async IAsyncEnumerable<FaceModel> GetFacesPartialAsync(bool includeDeleted = false)
    {
        var nextPage = string.Empty;
        var isLast = false;

		while (!isLast)
        {
            var query = includeDeleted ? "/v2/faces/?include_deleted=true" : "/v2/faces/";

            if (!string.IsNullOrEmpty(nextPage))
                query += includeDeleted ? $"&{nextPage}" : $"?{nextPage}";

			var response = await _client.GetFromJsonAsync<PartialResult<FaceModel>>(query);

			if (response is null)
				throw new Exception(nameof(response));

			if (response.Results is null)
				throw new Exception(nameof(response.Results));

			nextPage = response.NextLink;
			isLast = String.IsNullOrEmpty(response.NextLink);

            foreach (var face in response.Results)
                yield return face;
        }
    }

    /// <summary>
    /// Collects every face page into one list.
    /// </summary>
    public async Task<List<FaceModel>> GetFacesAsync(bool includeDeleted = false)
    {
        var result = new List<FaceModel>();
        await foreach (var face in GetFacesPartialAsync(includeDeleted))
            result.Add(face);
        return result;
    }

    /// <summary>
    /// Fetches one face by id; a failed status throws with the response body in the message.
    /// </summary>
    public async Task<FaceModel> GetFaceAsync(int id, bool includeDeleted = false)
    {
		{
			var response = await _client.GetAsync($"/v2/faces/{id}/");
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<FaceModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Expects an object whose Ids member holds the numbers, whereas GetDeletedFingerprintIdsList
    /// expects a bare JSON array.
    /// </summary>
    public async Task<List<int>> GetDeletedFaceIdsList()
    {
		{
			var response = await _client.GetAsync("/v2/faces/ids/");
			await response.ThrowIfNotSuccsessStatusCode();

			var result = await response.Content.ReadFromJsonAsync<DeletedModelIds>();
			if(result == null)
				throw new NullReferenceException(nameof(result));

			// ToList builds a new list for the caller from Ids.
			return result.Ids.ToList();
		}
	}

	/// <summary>
	/// Creates a face and returns the deserialized response, throwing on a JSON null body.
	/// </summary>
	public async Task<FaceModel> PostFaceAsync(FaceModel face)
    {
		{
			var response = await _client.PostAsJsonAsync("/v2/faces/", face);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<FaceModel>() ?? throw new NullReferenceException();
		}
	}

	/// <summary>
	/// Addresses the record by face.Id, so the model must carry the id of an existing face.
	/// </summary>
	public async Task<FaceModel> PatchFaceAsync(FaceModel face)
    {
		{
			var response = await _client.PatchAsJsonAsync($"/v2/faces/{face.Id}/", face);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<FaceModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Returns the IsDeleted flag of the record in the response body, or false when that body is
    /// JSON null. A failed status throws rather than returning false.
    /// </summary>
    public async Task<bool> DeleteFaceAsync(FaceModel face)
    {
		{
			var response = await _client.DeleteAsync($"/v2/faces/{face.Id}/");
			await response.ThrowIfNotSuccsessStatusCode();
			var result = await response.Content.ReadFromJsonAsync<FaceModel>();
			return result?.IsDeleted ?? false;
		}
	}

    /// <summary>
    /// Pages through fingerprints on the fingers endpoint with the same loop as employees.
    /// </summary>
    public async IAsyncEnumerable<FingerprintModel> GetFingerprintsPartialAsync(bool includeDeleted = false)
    {
        var nextPage = string.Empty;
        var isLast = false;

		while (!isLast)
        {
            var query = includeDeleted ? "/v2/fingers/?include_deleted=true" : "/v2/fingers/";

            if (!string.IsNullOrEmpty(nextPage))
                query += includeDeleted ? $"&{nextPage}" : $"?{nextPage}";

			var response = await _client.GetFromJsonAsync<PartialResult<FingerprintModel>>(query);

			if (response is null)
				throw new Exception(nameof(response));

			if (response.Results is null)
				throw new Exception(nameof(response.Results));

			nextPage = response.NextLink;
			isLast = String.IsNullOrEmpty(response.NextLink);

            foreach (var fp in response.Results)
                yield return fp;
        }
    }

    /// <summary>
    /// Collects every fingerprint page into one list.
    /// </summary>
    public async Task<List<FingerprintModel>> GetFingerprintsAsync(bool includeDeleted = false)
    {
        var result = new List<FingerprintModel>();
        await foreach (var fp in GetFingerprintsPartialAsync(includeDeleted))
            result.Add(fp);
        return result;
    }

    /// <summary>
    /// Fetches one fingerprint by id, throwing with the body text on a failed status.
    /// </summary>
    public async Task<FingerprintModel> GetFingerprintAsync(int id, bool includeDeleted = false)
    {
		{
			var response = await _client.GetAsync($"/v2/fingers/{id}/");
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<FingerprintModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Reads the response as a bare JSON array of ids, throwing on JSON null.
    /// </summary>
    public async Task<List<int>> GetDeletedFingerprintIdsList()
    {
		{
			var response = await _client.GetAsync("/v2/fingers/ids/");
			await response.ThrowIfNotSuccsessStatusCode();
			return (await response.Content.ReadFromJsonAsync<List<int>>()) ?? throw new NullReferenceException();
		}
	}

	/// <summary>
	/// Creates a fingerprint and returns the deserialized response.
	/// </summary>
	public async Task<FingerprintModel> PostFingerprintAsync(FingerprintModel fingerprint)
    {
		{
			var response = await _client.PostAsJsonAsync("/v2/fingers/", fingerprint);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<FingerprintModel>() ?? throw new NullReferenceException();
		}
	}

	/// <summary>
	/// Uses fingerprint.Id in the path, so the model must name an existing record.
	/// </summary>
	public async Task<FingerprintModel> PatchFingerprintAsync(FingerprintModel fingerprint)
    {
		{
			var response = await _client.PatchAsJsonAsync($"/v2/fingers/{fingerprint.Id}/", fingerprint);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<FingerprintModel>() ?? throw new NullReferenceException();
		}
	}

	/// <summary>
	/// Like DeleteFaceAsync, returns the deletion flag echoed in the body, or false for a JSON null
	/// body.
	/// </summary>
	public async Task<bool> DeleteFingerprintAsync(FingerprintModel fingerprint)
    {
		{
			var response = await _client.DeleteAsync($"/v2/fingers/{fingerprint.Id}/");
			await response.ThrowIfNotSuccsessStatusCode();
			FingerprintModel? result = await response.Content.ReadFromJsonAsync<FingerprintModel>();
			return result?.IsDeleted ?? false;
		}
	}

	/// <summary>
	/// These paths have no trailing slash before the query, unlike the other collections; the
	/// paging rules are otherwise the same.
	/// </summary>
	public async IAsyncEnumerable<UnconfirmedFaceModel> GetUnconfirmedFacesPartialAsync(bool includeDeleted = false)
	{
		var nextPage = string.Empty;
		var isLast = false;

		while (!isLast)
		{
			var query = includeDeleted ? "/v2/faces/unconfirmed?include_deleted=true" : "/v2/faces/unconfirmed";

			if (!string.IsNullOrEmpty(nextPage))
				query += includeDeleted ? $"&{nextPage}" : $"?{nextPage}";

			var response = await _client.GetFromJsonAsync<PartialResult<UnconfirmedFaceModel>>(query);

			if (response is null)
				throw new Exception(nameof(response));

			if (response.Results is null)
				throw new Exception(nameof(response.Results));

			nextPage = response.NextLink;
			isLast = String.IsNullOrEmpty(response.NextLink);

			foreach (var unconfirmed in response.Results)
				yield return unconfirmed;
		}
	}

	/// <summary>
	/// Collects the unconfirmed faces from every page into one list.
	/// </summary>
	public async Task<List<UnconfirmedFaceModel>> GetUnconfirmedFacesAsync(bool includeDeleted = false)
	{
		{
			var unconfirmed = new List<UnconfirmedFaceModel>();

			await foreach (var unconfirmedFace in GetUnconfirmedFacesPartialAsync(includeDeleted))
				unconfirmed.Add(unconfirmedFace);

			return unconfirmed;
		}
	}

	/// <summary>
	/// Updates the unconfirmed face named by the id argument and returns the server's copy.
	/// </summary>
	public async Task<UnconfirmedFaceModel> PatchUnconfirmedFaceAsync(int id, UnconfirmedFaceModel unconfirmedFace)
	{
		var response = await _client.PatchAsJsonAsync($"/v2/faces/unconfirmed/{id}/", unconfirmedFace);
		await response.ThrowIfNotSuccsessStatusCode();
		return await response.Content.ReadFromJsonAsync<UnconfirmedFaceModel>() ?? throw new NullReferenceException();
	}

	/// <summary>
	/// Starts the request and then awaits it. Because await binds tighter than ??, a JSON null list
	/// throws NullReferenceException. One request returns the whole list, with no paging.
	/// </summary>
	public async Task<List<RoleModel>> GetRolesAsync(bool includeDeleted = false)
    {
		{
			var response = _client.GetFromJsonAsync<List<RoleModel>>("/v2/access/roles/");
			return await response ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Reads the whole access right list in one request, with the same null rule.
    /// </summary>
    public async Task<List<AccessRightModel>> GetAccessRightsAsync()
    {
		{
			var response = _client.GetFromJsonAsync<List<AccessRightModel>>($"/v2/access/rights/");
			return await response ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Reads all controllers in one unpaged request.
    /// </summary>
    public async Task<List<ControllerModel>> GetControllersAsync(bool includeDeleted = false)
    {
		{
			var response = _client.GetFromJsonAsync<List<ControllerModel>>($"/v2/devices/controllers/");
			return await response ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Creates a controller and returns the deserialized response.
    /// </summary>
    public async Task<ControllerModel> PostControllerAsync(ControllerModel controller)
    {
		{
			var response = await _client.PostAsJsonAsync("/v2/devices/controllers/", controller);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<ControllerModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Addresses the controller by controller.Id.
    /// </summary>
    public async Task<ControllerModel> PatchControllerAsync(ControllerModel controller)
    {
		{
			var response = await _client.PatchAsJsonAsync($"/v2/devices/controllers/{controller.Id}/", controller);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<ControllerModel>() ?? throw new NullReferenceException();
		}
	}

	/// <summary>
	/// Takes only an id. Returns the IsDeleted flag from the echoed controller, or false for a JSON
	/// null body.
	/// </summary>
	public async Task<bool> DeleteController(int id)
    {
		{
			var response = await _client.DeleteAsync($"/v2/devices/controllers/{id}/");
			await response.ThrowIfNotSuccsessStatusCode();
			var result = await response.Content.ReadFromJsonAsync<ControllerModel>();
			return result?.IsDeleted ?? false;
		}
	}

    /// <summary>
    /// Reads all device licenses in one unpaged request.
    /// </summary>
    public async Task<List<DeviceLicenseModel>> GetLicensesAsync()
    {
		{
			var response = _client.GetFromJsonAsync<List<DeviceLicenseModel>>("/v2/device/licenses/");
			return await response ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Sends PATCH with no body and never reads the response body, so success is the only result.
    /// </summary>
    public async Task TakeLicenseForController(int controllerId)
    {
		{
			var response = await _client.PatchAsync($"/v2/devices/controllers/{controllerId}/take/", null);
			await response.ThrowIfNotSuccsessStatusCode();
		}
	}

    /// <summary>
    /// Sends PATCH with no body and returns the controller from the response, throwing on JSON
    /// null.
    /// </summary>
    public async Task<ControllerModel> FreeLicenseByController(int controllerId)
    {
		{
			var response = await _client.PatchAsync($"/v2/devices/controllers/{controllerId}/free/", null);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<ControllerModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Creates a controller group and returns the deserialized response.
    /// </summary>
    public async Task<ControllerGroupModel> PostControllerGroupAsync(ControllerGroupModel controllerGroup)
    {
		{
			var response = await _client.PostAsJsonAsync("/v2/devices/controllers/groups/", controllerGroup);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<ControllerGroupModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Addresses the group by controllerGroup.Id.
    /// </summary>
    public async Task<ControllerGroupModel> PatchControllerGroupAsync(ControllerGroupModel controllerGroup)
    {
		{
			var response = await _client.PatchAsJsonAsync($"/v2/devices/controllers/groups/{controllerGroup.Id}/", controllerGroup);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<ControllerGroupModel>() ?? throw new NullReferenceException();
		}
	}

	/// <summary>
	/// Reads no body and returns true only for 204 No Content, so any other success code, such as
	/// 200, gives false.
	/// </summary>
	public async Task<bool> DeleteControllerGroupAsync(int id)
    {
		{
			var response = await _client.DeleteAsync($"/v2/devices/controllers/groups/{id}/");
			await response.ThrowIfNotSuccsessStatusCode();
			return response.StatusCode  == HttpStatusCode.NoContent;
		}
	}

    /// <summary>
    /// Organizations have no include_deleted option, so the next value always follows a question
    /// mark.
    /// </summary>
    public async IAsyncEnumerable<OrganizationModel> GetOrganizationsPartialAsync()
    {
		var nextPage = string.Empty;
		var isLast = false;

		while (!isLast)
		{
			var query = "/v2/org/organizations/";

			if (!string.IsNullOrEmpty(nextPage))
				query += $"?{nextPage}";

			var response = await _client.GetFromJsonAsync<PartialResult<OrganizationModel>>(query);

			if (response is null)
				throw new Exception(nameof(response));

			if (response.Results is null)
				throw new Exception(nameof(response.Results));

			nextPage = response.NextLink;
			isLast = String.IsNullOrEmpty(response.NextLink);

			foreach (var org in response.Results)
				yield return org;
		}
    }

    /// <summary>
    /// Relies on GetFromJsonAsync to throw on a failed status; a JSON null body throws
    /// NullReferenceException.
    /// </summary>
    public async Task<OrganizationModel> GetOrganizationAsync(int id)
    {
		{
			var response = await _client.GetFromJsonAsync<OrganizationModel>($"/v2/org/organizations/{id}/");
			return response ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Reads the organization settings group together with its revision and settings list.
    /// </summary>
    public async Task<OrganizationSettingModel> GetOrganizationSettingsAsync()
    {
		{
			var response = await _client.GetFromJsonAsync<OrganizationSettingModel>("/v2/org/settings/");
			return response ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Reads the entry at /v2/org/settings/{id}/ as a single SettingModel.
    /// </summary>
    public async Task<SettingModel> GetSettingsAsync(int id)
    {
		{
			var response = await _client.GetFromJsonAsync<SettingModel>($"/v2/org/settings/{id}/");
			return response ?? throw new NullReferenceException();
		}
	}

	/// <summary>
	/// Creates a setting inside the settings group given by orgSettingsGroupId.
	/// </summary>
	public async Task<SettingModel> PostSettingsAsync(int orgSettingsGroupId, SettingModel settingModel)
    {
		{
			var response = await _client.PostAsJsonAsync($"/v2/org/settings/{orgSettingsGroupId}/settings/", settingModel);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<SettingModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Both orgSettingsGroupId and settingModel.Id form the path.
    /// </summary>
    public async Task<SettingModel> PatchSettingsAsync(int orgSettingsGroupId, SettingModel settingModel)
    {
		{
			var response = await _client.PatchAsJsonAsync($"/v2/org/settings/{orgSettingsGroupId}/settings/{settingModel.Id}/", settingModel);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<SettingModel>() ?? throw new NullReferenceException();
		}
	}

	/// <summary>
	/// Despite the Async name this is a paged stream, read with await foreach, with the same paging
	/// rules as employees.
	/// </summary>
	public async IAsyncEnumerable<TerminalGroupModel> GetTreminalGroupsAsync(bool includeDeleted = false)
    {
		var nextPage = string.Empty;
		var isLast = false;

		while (!isLast)
		{
			var query = includeDeleted ? "/v2/terminals/groups/?include_deleted=true" : "/v2/terminals/groups/";

			if (!string.IsNullOrEmpty(nextPage))
				query += includeDeleted ? $"&{nextPage}" : $"?{nextPage}";

			var response = await _client.GetFromJsonAsync<PartialResult<TerminalGroupModel>>(query);

			if (response is null)
				throw new Exception(nameof(response));

			if (response.Results is null)
				throw new Exception(nameof(response.Results));

			nextPage = response.NextLink;
			isLast = String.IsNullOrEmpty(response.NextLink);

			foreach (var tg in response.Results)
				yield return tg;
		}
    }

	/// <summary>
	/// Pages through terminal devices; there is no include_deleted option, so the next value
	/// follows a question mark.
	/// </summary>
	public async IAsyncEnumerable<TerminalModel> GetTerminalsAsync()
	{
		var nextPage = string.Empty;
		var isLast = false;

		while (!isLast)
		{
			var query = "/v2/terminals/devices/";

			if (!string.IsNullOrEmpty(nextPage))
				query += $"?{nextPage}";

			var response = await _client.GetFromJsonAsync<PartialResult<TerminalModel>>(query);

			if (response is null)
				throw new Exception(nameof(response));

			if (response.Results is null)
				throw new Exception(nameof(response.Results));

			nextPage = response.NextLink;
			isLast = String.IsNullOrEmpty(response.NextLink);

			foreach (var terminal in response.Results)
				yield return terminal;
		}
	}

	/// <summary>
	/// Registers a terminal device and returns the deserialized response.
	/// </summary>
	public async Task<TerminalModel> PostTerminalAsync(TerminalModel terminalModel)
    {
		{
			var response = await _client.PostAsJsonAsync("/v2/terminals/devices/", terminalModel);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<TerminalModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Reads the settings record of the terminal group whose id is given.
    /// </summary>
    public async Task<TerminalGroupSettingModel> GetTerminalGroupSettingsAsync(int terminalGropupId)
    {
		{
			var response = await _client.GetFromJsonAsync<TerminalGroupSettingModel>($"/v2/terminals/groups/{terminalGropupId}/settings/");
			return response ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Creates a setting item from the model and returns the server's copy.
    /// </summary>
    public async Task<TerminalGroupSettingItemModel> PostTerminalGroupSettingsAsync(TerminalGroupSettingItemModel model)
    {
		{
			var response = await _client.PostAsJsonAsync("/v2/terminals/groups/settings/", model);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<TerminalGroupSettingItemModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Updates the item addressed by model.Id.
    /// </summary>
    public async Task<TerminalGroupSettingItemModel> PatchTerminalGroupSettingsAsync(TerminalGroupSettingItemModel model)
    {
		{
			var response = await _client.PatchAsJsonAsync($"/v2/terminals/groups/settings/{model.Id}/", model);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<TerminalGroupSettingItemModel>() ?? throw new NullReferenceException();
		}
	}

    /// <summary>
    /// Posts an event log entry and returns the deserialized response.
    /// </summary>
    public async Task<EventLogModel> PostEventLogAsync(EventLogModel eventLog)
    {
		{
			var response = await _client.PostAsJsonAsync("/v2/logs/events/", eventLog);
			await response.ThrowIfNotSuccsessStatusCode();
			return await response.Content.ReadFromJsonAsync<EventLogModel>() ?? throw new NullReferenceException();
		}
	}
}
