/*
 * Attendance record linking an employee, and optionally a role, to an opened time and an optional
 * closed time, plus deletion flag and pmid.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.Acl;
public class AttendanceModel
{
	[JsonProperty("id")]
	public int Id;

	[JsonProperty("opened")]
	public DateTimeOffset Opened;

	[JsonProperty("closed")]
	public DateTimeOffset? Closed;

	[JsonProperty("employee")]
	public int Employee;

	[JsonProperty("role")]
	public int? Role;

	[JsonProperty("is_deleted")]
	public bool IsDeleted { get; set; } = false;

	[JsonProperty("pmid")]
	public Guid? Pmid { get; set; }
}
