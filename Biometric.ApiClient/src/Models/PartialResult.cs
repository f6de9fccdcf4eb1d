/*
 * One page of a paged list: a count, next and previous links, and the page's items. Client stops
 * paging when NextLink is null or empty.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models;
public class PartialResult<T>
{
	[JsonProperty("count")]
	public int Count { get; set; }

	[JsonProperty("next")]
	public string? NextLink { get; set; }

	[JsonProperty("previous")]
	public string? PreviousLink { get; set; }

	[JsonProperty("results")]
	public IEnumerable<T> Results { get; set; }
}
