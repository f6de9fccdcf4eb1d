/*
 * Employee record holding a name, optional card and pincode, a base role, a list of role ids, a
 * deletion flag, a uuid and an optional default pmid.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models.Acl;
public class EmployeeModel
{
	[JsonProperty("id")]
	public int Id { get; set; }

	[JsonProperty("name")]
	public string Name { get; set; }

	[JsonProperty("card_number")]
	public string? Card { get; set; }

	[JsonProperty("pincode")]
	public string? Pincode { get; set; }

	[JsonProperty("base_role")]
	public int? BaseRole { get; set; }

	[JsonProperty("role")]
	public List<int> Roles { get; set; }

	[JsonProperty("is_deleted")]
	public bool IsDeleted { get; set; } = false;
	
	[JsonProperty("uuid")]
	public Guid Uuid { get; set; }

	[JsonProperty("default_pmid")]
	public Guid? DefaultPmid { get; set; }

	/// <summary>
	/// Shows only name, id and card, leaving out the pincode and roles.
	/// </summary>
	public override string ToString()
	{
		return $"Employee from server: Name: {Name}, Id: {Id}, Card: {Card} ";
	}
}
