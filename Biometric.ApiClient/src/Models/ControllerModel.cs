using Biometric.Core.Enums;
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models;

/// <summary>
/// A controller as the server keeps it; the connection properties are the device's settings as JSON.
/// </summary>
public class ControllerModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("model")]
	public ControllerModelEnum Model { get; set; }

	[JsonProperty("working_mode")]
	public WorkingMode WorkingMode { get; set; }

	[JsonProperty("connection_properties")]
	public string? ConnectionProperties { get; set; }

	[JsonProperty("title")]
	public string? Title { get; set; }

	[JsonProperty("license")]
	public int? License { get; set; }

	[JsonProperty("is_deleted")]
	public bool IsDeleted { get; set; }
}
