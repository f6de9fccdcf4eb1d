/*
 * Wraps a single CardInfo under the "CardInfo" JSON key for serialization.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models.CardInfo
{
    public class PostCard
    {
        [JsonProperty("CardInfo")]
        public CardInfo CardInfo { get; set; }
    }
}
