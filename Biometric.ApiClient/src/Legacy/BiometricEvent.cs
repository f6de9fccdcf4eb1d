/*
 * Carries one identification event to and from JSON under its snake_case property names: the
 * owner, the organization and the controller it belongs to, what happened and which credential was
 * used.
 */
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models
{
    /// <summary>
    /// An identification event (acl/event/): who, where and with what.
    /// </summary>
    public class BiometricEvent
    {
        [JsonProperty("owner_id")]
        public int OwnerId { get; set; }
        [JsonProperty("organization_id")]
        public int OrganizationId { get; set; }
        [JsonProperty("event_type")]
        public BiometricEventType EventType { get; set; }
        [JsonProperty("biometric_type")]
        public BiometricType BiometricType { get; set; }
        [JsonProperty("controller_id")]
        public int ControllerId { get; set; }
    }

    /// <summary>
    /// Members have no explicit values, so they count from 0 in declaration order: Open 0, Close 1,
    /// Failed 2.
    /// </summary>
    public enum BiometricEventType
    {
        Open,
        Close,
        Failed
    }

    public enum BiometricType
    {
        Card,
        Biometric,
        Face,
        Fingerprints
    }
}
