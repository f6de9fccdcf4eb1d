/*
 * One named setting with a string value and its own revision number.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.OrgStructure;
public class SettingModel
{
	[JsonProperty("id")]
	public int Id;

	[JsonProperty("name")]
	public string? Name;

	[JsonProperty("value")]
	public string? Value;

	[JsonProperty("revision")]
	public int Revision;
}
