/*
 * Settings record for one terminal group: the group id, a revision, and its list of setting items.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.OrgStructure;

public class TerminalGroupSettingModel
{
	[JsonProperty("id")]
	public int Id;

	[JsonProperty("group")]
	public int Group;

	[JsonProperty("revision")]
	public int Revision;

	[JsonProperty("settings")]
	public List<TerminalGroupSettingItemModel> Settings;
}
