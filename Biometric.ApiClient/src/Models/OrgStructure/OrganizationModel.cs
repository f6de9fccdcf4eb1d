/*
 * An organization with a name, and its uuid and external id kept as strings. It also holds an
 * active flag, a code, a time zone string, its network id and name, and an optional user id.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.OrgStructure;
public class OrganizationModel
{
	[JsonProperty("id")]
	public int Id;

	[JsonProperty("name")]
	public string? Name;

	[JsonProperty("uuid")]
	public string? Uuid;

	[JsonProperty("ext_id")]
	public string? ExtId;

	[JsonProperty("active")]
	public bool IsActive;

	[JsonProperty("code")]
	public string? Code;

	[JsonProperty("time_zone")]
	public string? TimeZone;

	[JsonProperty("network")]
	public int NetworkId;

	[JsonProperty("network_name")]
	public string? NetworkName;

	[JsonProperty("user")]
	public int? UserId;	
}
