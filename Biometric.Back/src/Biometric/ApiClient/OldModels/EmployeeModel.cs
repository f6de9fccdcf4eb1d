/*
 * Employee record exchanged with the API. Newtonsoft maps each property to the lower-camel JSON
 * key in its attribute, and the employee's fingerprints are nested as a list of FingerprintModel.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Biometric.ApiClient.OldModels
{
    /// <summary>
    /// Данные для api
    /// </summary>
    public class EmployeeModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("employeeId")]
        public Guid EmployeeId { get; set; }

        /// <summary>
        /// Holds the FingerprintModel type from this same namespace, and each entry carries its own
        /// EmployeeId.
        /// </summary>
        [JsonProperty("fingers")]
        public List<FingerprintModel> Fingers { get; set; }

        [JsonProperty("card")]
        public string Card { get; set; }

        [JsonProperty("pin")]
        public int Pin { get; set; }
    }
}
