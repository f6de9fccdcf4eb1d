/*
 * Wraps the card search conditions under the outer "CardInfoSearchCond" JSON key.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models.CardInfo
{
    public sealed class CardInfoSearchRequest
    {
        [JsonProperty("CardInfoSearchCond")]
        public CardInfoSearchCond CardInfoSearchCond { get; set; }
    }
}
