/*
 * Maps the device time XML, holding the time mode, local time and time zone as strings. The root
 * carries no namespace, so a document whose root has one is rejected by XmlSerializer.
 */
using System.Xml.Serialization;

namespace Biometric.DeviceClient.Models
{
    [XmlRoot(ElementName = "Time")]
    public class Time
    {
        [XmlElement(ElementName = "timeMode")]
        public string? TimeMode { get; set; }

        [XmlElement(ElementName = "localTime")]
        public string? LocalTime { get; set; }

        [XmlElement(ElementName = "timeZone")]
        public string? TimeZone { get; set; }
    }
}
