/*
 * A fingerprint entry for one employee: its number, the fingerprint data as a string, and a
 * deletion flag.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.Acl;
public class FingerprintModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("number")]
	public int Number { get; set; }

	[JsonProperty("fingerprint")]
	public string? Fingerprint { get; set; }

	[JsonProperty("employee")]
	public int EmployeeId { get; set; }

	[JsonProperty("is_deleted")]
	public bool IsDeleted { get; set; } = false;
}
