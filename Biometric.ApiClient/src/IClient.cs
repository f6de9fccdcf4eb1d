/*
 * Declares what callers can do against the API without depending on Client. It covers setup
 * members, paged async streams per collection, list methods that gather those streams, and
 * single-record get, create, update and delete calls.
 */
using Biometric.ApiClient.Models;
using Biometric.ApiClient.Models.Acl;
using Biometric.ApiClient.Models.DeviceLicense;
using Biometric.ApiClient.Models.OrgStructure;

namespace Biometric.ApiClient;

public interface IClient
{
    /// <summary>
    /// In Client, true once Initialize has stored credentials.
    /// </summary>
    bool IsInitialized { get; }
	/// <summary>
	/// Declared with non-nullable strings, while Client accepts nullable ones and checks them at
	/// run time.
	/// </summary>
	void Initialize(string login, string password, TimeSpan timeout);
	/// <summary>
	/// In Client this must run before the first request on the shared HttpClient.
	/// </summary>
	void SetTimeout(TimeSpan timeout);
	Task<AttendanceModel> PostAttendanceAsync(AttendanceModel attendance);
    Task<AttendanceModel> PatchAttendanceAsync(int attendanceId, AttendanceModel attendance);
	/// <summary>
	/// Unlike the other partial streams, includeDeleted has no default here.
	/// </summary>
	IAsyncEnumerable<AttendanceModel> GetAttendancesPartialAsync(bool includeDeleted);
	IAsyncEnumerable<EmployeeModel> GetEmployeesPartialAsync(bool includeDeleted = false);
    Task<List<EmployeeModel>> GetEmployeesAsync(bool includeDeleted = false);
	IAsyncEnumerable<FaceModel> GetFacesPartialAsync(bool includeDeleted = false);
    Task<List<FaceModel>> GetFacesAsync(bool includeDeleted = false);
	Task<FaceModel> GetFaceAsync(int id, bool includeDeleted = false);
	Task<List<int>> GetDeletedFaceIdsList();
	Task<FaceModel> PostFaceAsync(FaceModel face);
	Task<FaceModel> PatchFaceAsync(FaceModel face);
	/// <summary>
	/// The bool delete results report the server's deletion flag, or for controller groups a 204
	/// status, rather than mere success; a failed status throws instead.
	/// </summary>
	Task<bool> DeleteFaceAsync(FaceModel face);
	IAsyncEnumerable<FingerprintModel> GetFingerprintsPartialAsync(bool includeDeleted = false);
	Task<List<FingerprintModel>> GetFingerprintsAsync(bool includeDeleted = false);
	Task<FingerprintModel> GetFingerprintAsync(int id, bool includeDeleted = false);
	Task<List<int>> GetDeletedFingerprintIdsList();
	Task<FingerprintModel> PostFingerprintAsync(FingerprintModel fingerprint);
	Task<FingerprintModel> PatchFingerprintAsync(FingerprintModel fingerprint);
	Task<bool> DeleteFingerprintAsync(FingerprintModel fingerprint);
	IAsyncEnumerable<UnconfirmedFaceModel> GetUnconfirmedFacesPartialAsync(bool includeDeleted = false);
	Task<List<UnconfirmedFaceModel>> GetUnconfirmedFacesAsync(bool includeDeleted = false);
	Task<UnconfirmedFaceModel> PatchUnconfirmedFaceAsync(int id, UnconfirmedFaceModel unconfirmedFace);
	Task<List<RoleModel>> GetRolesAsync(bool includeDeleted = false);
	Task<List<AccessRightModel>> GetAccessRightsAsync();
	Task<List<ControllerModel>> GetControllersAsync(bool includeDeleted = false);
	Task<ControllerModel> PostControllerAsync(ControllerModel controller);
	Task<ControllerModel> PatchControllerAsync(ControllerModel controller);
	Task<bool> DeleteController(int id);
	Task<List<DeviceLicenseModel>> GetLicensesAsync();
	Task TakeLicenseForController(int controllerId);
	Task<ControllerModel> FreeLicenseByController(int controllerId);
	Task<ControllerGroupModel> PostControllerGroupAsync(ControllerGroupModel controllerGroup);
	Task<ControllerGroupModel> PatchControllerGroupAsync(ControllerGroupModel controllerGroup);
	Task<bool> DeleteControllerGroupAsync(int id);
	IAsyncEnumerable<OrganizationModel> GetOrganizationsPartialAsync();
	Task<OrganizationModel> GetOrganizationAsync(int id);
	Task<OrganizationSettingModel> GetOrganizationSettingsAsync();
    Task<SettingModel> GetSettingsAsync(int id);
	Task<SettingModel> PostSettingsAsync(int orgSettingsGroupId, SettingModel settingModel);
	Task<SettingModel> PatchSettingsAsync(int orgSettingsGroupId, SettingModel settingModel);
	/// <summary>
	/// Returns a stream despite the Async name, so callers read it with await foreach.
	/// </summary>
	IAsyncEnumerable<TerminalGroupModel> GetTreminalGroupsAsync(bool includeDeleted = false);
    Task<TerminalModel> PostTerminalAsync(TerminalModel terminalModel);
    Task<TerminalGroupSettingModel> GetTerminalGroupSettingsAsync(int terminalGropupId);
    Task<TerminalGroupSettingItemModel> PostTerminalGroupSettingsAsync(TerminalGroupSettingItemModel model);
    Task<TerminalGroupSettingItemModel> PatchTerminalGroupSettingsAsync(TerminalGroupSettingItemModel model);
    Task<EventLogModel> PostEventLogAsync(EventLogModel eventLog);
    /// <summary>
    /// False only when no credentials are set; login errors throw.
    /// </summary>
    Task<bool> TryGetToken();
    IAsyncEnumerable<TerminalModel> GetTerminalsAsync();
	/// <summary>
	/// In Client each call appends its values to the default headers.
	/// </summary>
	void SetMetadata(Action<ApiClientMetadata> options);
}
