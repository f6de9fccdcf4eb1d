/*
 * Holds a card search reply: the search identifier, a status string, two match counts and the
 * returned CardInfo list. The list stays null when the reply has no CardInfo key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Biometric.DeviceClient.Models.CardInfo
{
    public class CardInfoSearch
    {
        [JsonProperty("searchID")]
        public string SearchID { get; set; }
        [JsonProperty("responseStatusStrg")]
        public string ResponseStatusStrg { get; set; }
        [JsonProperty("numOfMatches")]
        public int NumOfMatches { get; set; }
        [JsonProperty("totalMatches")]
        public int TotalMatches { get; set; }
        [JsonProperty("CardInfo")]
        public List<CardInfo> CardInfo { get; set; }
    }
}
