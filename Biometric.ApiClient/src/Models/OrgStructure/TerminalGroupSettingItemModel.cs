/*
 * One name-value setting item with its own id and a group_setting id.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.OrgStructure;
public class TerminalGroupSettingItemModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("name")]
	public string Name { get; set; }

	[JsonProperty("value")]
	public string Value { get; set; }

	[JsonProperty("group_setting")]
	public int GroupSetting { get; set; }
}
