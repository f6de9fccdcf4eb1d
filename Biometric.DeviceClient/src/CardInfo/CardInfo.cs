/*
 * Describes one card bound to a person by employee number. PostCard also uses it to send a single
 * card.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models.CardInfo
{
    public class CardInfo
    {
        [JsonProperty("employeeNo")]
        public string? EmployeeNo { get; set; }

        [JsonProperty("cardNo")]
        public string? CardNo { get; set; }

        [JsonProperty("cardType")]
        public string? CardType { get; set; }
    }
}
