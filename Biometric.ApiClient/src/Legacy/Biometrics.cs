using Newtonsoft.Json;

namespace Biometric.ApiClient.Models
{
    /// <summary>
    /// A fingerprint template of one employee (acl/fingerprint/); Owner is the employee id.
    /// </summary>
    public class FingerprintModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("number")]
        public int Number { get; set; }
        [JsonProperty("fingerprint")]
        public string Fingerprint { get; set; }
        [JsonProperty("owner")]
        public int Owner { get; set; }
        [JsonProperty("is_deleted")]
        public bool IsDeleted { get; set; }
    }

    /// <summary>
    /// A face of one employee (acl/face/); FaceImg holds the encrypted image.
    /// </summary>
    public class FaceModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("face")]
        public string Face { get; set; }
        [JsonProperty("face_img")]
        public string FaceImg { get; set; }
        [JsonProperty("owner")]
        public int Owner { get; set; }
        [JsonProperty("is_deleted")]
        public bool IsDeleted { get; set; }
    }
}
