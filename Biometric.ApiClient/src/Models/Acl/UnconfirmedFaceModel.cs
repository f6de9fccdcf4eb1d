/*
 * A face image awaiting confirmation for an employee, with a status, a deletion flag and an
 * optional face id.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.Acl;
public class UnconfirmedFaceModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("face_img")]
	public string FaceImg { get; set; }

	[JsonProperty("status")]
	public FaceConfirmationStatus Status { get; set; }

	[JsonProperty("is_deleted")]
	public bool IsDeleted { get; set; } = false;

	[JsonProperty("employee")]
	public int EmployeeId { get; set; }

	[JsonProperty("face")]
	public int? Face { get; set; }
}

/// <summary>
/// Numbering starts at 1, so a default 0 status matches no named member.
/// </summary>
public enum FaceConfirmationStatus
{
	NotProccessed = 1,
	Proccessing = 2,
	NotAccepted = 3,
	Accepted = 4
}
