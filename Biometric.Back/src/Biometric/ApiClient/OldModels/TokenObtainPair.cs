/*
 * Refresh and access token strings, read from the JSON keys "refresh" and "access".
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.OldModels
{
    public class TokenObtainPair
    {
        [JsonProperty("refresh")]
        public string Refresh { get; set; }

        [JsonProperty("access")]
        public string Access { get; set; }
    }
}
