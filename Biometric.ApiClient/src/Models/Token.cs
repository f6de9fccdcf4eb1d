namespace Biometric.ApiClient.Models;

/// <summary>
/// The token endpoint's answer: the bearer access token, its key and when it expires.
/// </summary>
public class Token
{
	public string? Access { get; set; }
	public string? Key { get; set; }
	public DateTime ExpirationTime { get; set; }
}
