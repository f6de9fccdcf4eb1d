/*
 * An access right record with id, mode text and description; the Mode enum gives two modes the
 * numbers 1 and 2.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.Acl;

public class AccessRightModel
{
	[JsonProperty("id")]
	public required int Id { get; set; }

	[JsonProperty("mode")]
	public required string Mode { get; set; }

	[JsonProperty("description")]
	public required string Description { get; set; }
}

public enum Mode
{
	TimeControl = 1,
	Main = 2
}
