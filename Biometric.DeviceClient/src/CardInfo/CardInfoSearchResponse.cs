/*
 * Unwraps a card search reply from its outer "CardInfoSearch" JSON key.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models.CardInfo
{
    public class CardInfoSearchResponse
    {
        [JsonProperty("CardInfoSearch")]
        public CardInfoSearch CardInfoSearch { get; set; }
    }
}
