/*
 * A named controller group with an id and a deletion flag.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models;
public class ControllerGroupModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("name")]
	public string? Name { get; set; }

	[JsonProperty("is_deleted")]
	public bool IsDeleted { get; set; } = false;
}
