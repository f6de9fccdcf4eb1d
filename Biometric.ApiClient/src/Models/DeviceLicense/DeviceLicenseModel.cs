/*
 * A license record with its code, total and reserved counts, the owning organization id, and a
 * list of controller ids.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.DeviceLicense;

public class DeviceLicenseModel
{
	[JsonProperty("id")]
	public int Id;

	[JsonProperty("license_code")]
	public LicenseCode LicenseCode;

	[JsonProperty("total")]
	public int Total;

	[JsonProperty("org")]
	public int Org;

	[JsonProperty("controller")]
	public List<int>? Controllers;

	[JsonProperty("reserved")]
	public int Reserved;
}

/// <summary>
/// Members carry explicit numbers, so the default 0 matches none of them.
/// </summary>
public enum LicenseCode
{
	GetIDDevice = 36029701,
	GetIDFace = 36050118,
	GetIDServer = 36029602
}
