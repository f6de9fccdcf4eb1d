/*
 * A revisioned organization settings group holding its list of setting entries.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.OrgStructure;
public class OrganizationSettingModel
{
	[JsonProperty("id")]
	public int Id;

	[JsonProperty("revision")]
	public int Revision;

	[JsonProperty("settings")]
	public List<SettingModel>? Settings;
}
