/*
 * An event log entry with time, type text, up to two employee ids, optional controller and
 * attendance ids, and extra text. Every member except Id is nullable, so any of them can be
 * absent.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models;
public class EventLogModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("timestamp")]
	public DateTimeOffset? Timestamp { get; set; }

	[JsonProperty("type")]
	public string? Type { get; set; }

	[JsonProperty("employee")]
	public int? Employee { get; set; }

	[JsonProperty("employee_2")]
	public int? Employee2 { get; set; }

	[JsonProperty("controller")]
	public int? Controller { get; set; }

	[JsonProperty("attendance")]
	public int? Attendance { get; set; }

	[JsonProperty("extra")]
	public string? Extra { get; set; }
}
