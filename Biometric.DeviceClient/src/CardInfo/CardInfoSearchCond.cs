/*
 * Sets the card search query: a search identifier, a result offset, a page size and the employee
 * numbers to look up. Each number is wrapped in an EmployeeNoList object so it serializes as
 * {"employeeNo": ...}.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Biometric.DeviceClient.Models.CardInfo
{
    public sealed class CardInfoSearchCond
    {
        [JsonProperty("searchID")] public string SearchID { get; set; }
        [JsonProperty("searchResultPosition")]
        public int SearchResultPosition { get; set; }
        [JsonProperty("maxResults")]
        public int MaxResults { get; set; }
        [JsonProperty("employeeNoList")]
        public List<EmployeeNoList> EmployeeNoList { get; set; }
    }
}
