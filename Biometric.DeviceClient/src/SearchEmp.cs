/*
 * Builds the person search query. SearchEmp wraps UserInfoSearchCond under its JSON key, which
 * gives a search identifier, the number of results to return and the offset to start from.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class SearchEmp
    {
        [JsonProperty("UserInfoSearchCond")]
        public UserInfoSearchCond UserInfoSearchCond { get; set; }
    }

    public class UserInfoSearchCond
    {
        [JsonProperty("searchID")]
        public string SearchID { get; set; }

        [JsonProperty("maxResults")]
        public int MaxResults { get; set; }

        [JsonProperty("searchResultPosition")]
        public int SearchResultPosition { get; set; }
    }
}
