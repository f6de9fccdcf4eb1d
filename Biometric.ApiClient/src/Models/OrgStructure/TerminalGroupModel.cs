/*
 * A terminal group with id, uuid, name, active flag and deletion flag, streamed by
 * GetTreminalGroupsAsync.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.OrgStructure;
public class TerminalGroupModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("uuid")]
	public Guid Uuid { get; set; }

	[JsonProperty("name")]
	public string? Name { get; set; }

	[JsonProperty("active")]
	public bool Active { get; set; }

	[JsonProperty("is_deleted")]
	public bool IsDeleted { get; set; } = false;
}
