/*
 * A face entry for one employee: face data and image as strings, a deletion flag, and an optional
 * time read from the created_pos key.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.Acl;
public class FaceModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("face")]
	public string? Face { get; set; }

	[JsonProperty("employee")]
	public int EmployeeId { get; set; }

	[JsonProperty("face_img")]
	public string? FaceImg { get; set; }

	[JsonProperty("is_deleted")]
	public bool IsDeleted { get; set; } = false;

	[JsonProperty("created_pos")]
	public DateTimeOffset? Created { get; set; }
}
