/*
 * Wraps card reader settings under the "CardReaderCfg" key: an enable flag and three integers for
 * the face recognition timeout, the recognition interval and the independent swipe interval.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class ReaderConfig
    {
        [JsonProperty("CardReaderCfg")]
        public CardReaderCfg? CardReaderCfg { get; set; }
    }

    public class CardReaderCfg
    {
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        [JsonProperty("faceRecogizeTimeOut")]
        public int FaceRecogizeTimeOut { get; set; }

        [JsonProperty("faceRecogizeInterval")]
        public int FaceRecogizeInterval { get; set; }

        [JsonProperty("independSwipeIntervals")]
        public int IndependSwipeIntervals { get; set; }
    }
}
