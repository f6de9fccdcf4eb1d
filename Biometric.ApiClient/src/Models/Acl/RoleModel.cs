/*
 * A role with a name, the access mode ids it grants, a maximum attendance duration and a uuid.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.Acl;
public class RoleModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("name")]
	public string? Name { get; set; }

	[JsonProperty("access_modes")]
	public List<int> AccessRights { get; set; }

	[JsonProperty("attendance_max_duration")]
	public int MaxAttendanceDuration { get; set; }

	[JsonProperty("uuid")]
	public Guid Uuid { get; set; }
}
