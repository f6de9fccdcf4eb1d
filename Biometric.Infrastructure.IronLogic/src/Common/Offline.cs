/*
 * Single accept flag read from the offline key of BtConnectionSettings.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Common
{
    public class Offline
    {
        [JsonProperty("accept")]
        public bool Accept { get; set; }
    }
}
