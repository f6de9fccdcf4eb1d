using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Biometric.External.ExternalModels
{
    /// <summary>
    /// The POS server's employee list (resto/api/employees). The front plug-in reads it as XML
    /// turned into JSON, so the JSON names follow the XML element names.
    /// </summary>
    [XmlRoot("employees")]
    public class Employees
    {
        [XmlElement("employee")]
        [JsonProperty("employee")]
        public List<EmployeeItem> Employee { get; set; }
    }

    public class EmployeeItem
    {
        [XmlElement("id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [XmlElement("preferredDepartmentCode")]
        [JsonProperty("preferredDepartmentCode")]
        public string PreferredDepartmentCode { get; set; }
    }

    /// <summary>
    /// The JSON form of the employee list document.
    /// </summary>
    public class MainXml
    {
        [JsonProperty("employees")]
        public Employees Employees { get; set; }
    }

    /// <summary>
    /// The POS server's department list (resto/api/corporation/departments).
    /// </summary>
    [XmlRoot("corporateItemDtoes")]
    public class CorporateItemDtoes
    {
        [XmlElement("corporateItemDto")]
        public List<CorporateItemDto> CorporateItemDto { get; set; }
    }

    public class CorporateItemDto
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("code")]
        public string Code { get; set; }
    }
}
