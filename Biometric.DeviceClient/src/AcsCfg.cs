using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    /// <summary>
    /// Device settings exchanged as JSON; every flag is a non-nullable bool, so a flag missing from
    /// a reply reads as false and serializing always sends every flag.
    /// </summary>
    public class AcsCfg
    {
        /// <summary>
        /// Indicates whether the device is working in captured picture uploading mode or not.
        /// </summary>
        [JsonProperty("uploadCapPic")]
        public bool UploadCapPic { get; set; }

        /// <summary>
        /// This function can only be configured via client software or web browser
        /// </summary>
        [JsonProperty("saveCapPic")]
        public bool SaveCapPic { get; set; }

        /// <summary>
        /// Indicates whether the voice prompt function is enabled.
        /// </summary>
        [JsonProperty("voicePrompt")]
        public bool VoicePrompt { get; set; }

        /// <summary>
        /// Indicates whether the face image will be displayed on live view when authenticated.
        /// </summary>
        [JsonProperty("showPicture")]
        public bool ShowPicture { get; set; }

        /// <summary>
        /// Indicates whether the employee No. should be displayed on the device.
        /// </summary>
        [JsonProperty("showEmployeeNo")]
        public bool ShowEmployeeNo { get; set; }

        /// <summary>
        /// Indicates whether the name should be displayed on the device.
        /// </summary>
        [JsonProperty("showName")]
        public bool ShowName { get; set; }

        /// <summary>
        /// Indicates whether to upload the picture which is captured during authentication to the live view automatically.
        /// </summary>
        [JsonProperty("uploadVerificationPic")]
        public bool UploadVerificationPic { get; set; }

        /// <summary>
        /// This function can only be configured via client software or web browser
        /// </summary>
        [JsonProperty("saveVerificationPic")]
        public bool SaveVerificationPic { get; set; }

        /// <summary>
        /// This function can only be configured via client software or web browser
        /// </summary>
        [JsonProperty("saveFacePic")]
        public bool SaveFacePic { get; set; }
    }
}
