/*
 * Maps the device information XML document for XmlSerializer. Elements in the root's namespace
 * become properties, the version is read from an attribute, and loose text directly under the root
 * goes to Text. Elements missing from the document leave their defaults: 0, false or null. Numeric
 * and boolean elements must hold valid XML values, such as true, false, 1 or 0 for supportBeep, or
 * deserialization throws.
 */
using System.Xml.Serialization;

namespace Biometric.DeviceClient.Models
{
    [XmlRoot(ElementName = "DeviceInfo", Namespace = "http://www.isapi.org/ver20/XMLSchema")]
    public class DeviceInfo
    {
        [XmlElement(ElementName = "deviceName")]
        public string? DeviceName { get; set; }

        /// <summary>
        /// This is parsed as an int, so an empty or non-numeric deviceID element makes the whole
        /// deserialization fail instead of yielding 0.
        /// </summary>
        [XmlElement(ElementName = "deviceID")]
        public int DeviceID { get; set; }

        [XmlElement(ElementName = "model")]
        public string? Model { get; set; }

        [XmlElement(ElementName = "serialNumber")]
        public string? SerialNumber { get; set; }

        [XmlElement(ElementName = "macAddress")]
        public string? MacAddress { get; set; }

        [XmlElement(ElementName = "firmwareVersion")]
        public string? FirmwareVersion { get; set; }

        [XmlElement(ElementName = "firmwareReleasedDate")]
        public string? FirmwareReleasedDate { get; set; }

        [XmlElement(ElementName = "encoderVersion")]
        public string? EncoderVersion { get; set; }

        [XmlElement(ElementName = "encoderReleasedDate")]
        public string? EncoderReleasedDate { get; set; }

        [XmlElement(ElementName = "deviceType")]
        public string? DeviceType { get; set; }

        [XmlElement(ElementName = "telecontrolID")]
        public int TelecontrolID { get; set; }

        [XmlElement(ElementName = "supportBeep")]
        public bool SupportBeep { get; set; }

        [XmlElement(ElementName = "localZoneNum")]
        public int LocalZoneNum { get; set; }

        [XmlElement(ElementName = "alarmOutNum")]
        public int AlarmOutNum { get; set; }

        [XmlElement(ElementName = "electroLockNum")]
        public int ElectroLockNum { get; set; }

        [XmlElement(ElementName = "RS485Num")]
        public int RS485Num { get; set; }

        [XmlElement(ElementName = "marketType")]
        public int MarketType { get; set; }

        /// <summary>
        /// The value is read with XML's culture-invariant number rules, so "2.0" becomes 2.0
        /// whatever the current culture is.
        /// </summary>
        [XmlAttribute(AttributeName = "version")]
        public double Version { get; set; }

        [XmlAttribute(AttributeName = "xmlns")]
        public string? Xmlns { get; set; }

        /// <summary>
        /// Receives character data placed directly in the root element, not the text of any child
        /// element.
        /// </summary>
        [XmlText]
        public string? Text { get; set; }
    }
}
