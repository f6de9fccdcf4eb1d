/*
 * One stored fingerprint, mapped from JSON. It has a numeric id, a finger number, the fingerprint
 * as a string and the owning employee's Guid.
 */
using Newtonsoft.Json;
using System;

namespace Biometric.ApiClient.OldModels
{
    public class FingerprintModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("fingerprint")]
        public string Fingerprint { get; set; }

        [JsonProperty("employeeId")]
        public Guid EmployeeId { get; set; }
    }
}
