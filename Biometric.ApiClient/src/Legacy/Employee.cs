using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models
{
    /// <summary>
    /// An employee as BiometricApiClient sends and reads it (acl/employee/): the card is the link to
    /// the POS user, ExtId the POS user's id.
    /// </summary>
    public class Employee
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("card")]
        public string Card { get; set; }
        [JsonProperty("ext_id")]
        public Guid ExtId { get; set; }
        [JsonProperty("default_unit_id")]
        public Guid DefaultUnitId { get; set; }
        [JsonProperty("org")]
        public int Org { get; set; }
        [JsonProperty("allowed_units")]
        public List<int> AllowedUnits { get; set; }
        [JsonProperty("allowed_zones")]
        public List<int> AllowedZones { get; set; }
        [JsonProperty("is_deleted")]
        public bool IsDeleted { get; set; }
    }
}
