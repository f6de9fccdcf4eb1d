/*
 * A terminal device with id and uuid, its ip string and port, an optional machine id, its group
 * id, a main flag and a deletion flag.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.OrgStructure;
public class TerminalModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("uuid")]
	public Guid Uuid { get; set; }

	[JsonProperty("ip")]
	public string Ip { get; set; }

	[JsonProperty("port")]
	public int Port { get; set; }

	[JsonProperty("machine_id")]
	public string? MachineId { get; set; }

	[JsonProperty("group")]
	public int Group { get; set; }

	[JsonProperty("is_main")]
	public bool IsMain { get; set; }

	[JsonProperty("is_deleted")]
	public bool IsDeleted { get; set; } = false;
}
