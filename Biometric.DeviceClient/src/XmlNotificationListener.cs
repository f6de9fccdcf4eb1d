/*
 * Maps one HTTP host notification target: an id, a URL, a protocol, parameter and addressing
 * formats, an IP address and a port. No XmlRoot namespace is set, so a standalone root element
 * must carry none.
 */
using System.Xml.Serialization;

namespace Biometric.DeviceClient.Models
{
    [XmlRoot(ElementName = "HttpHostNotification")]
    public class XmlNotificationListener
    {
        [XmlElement(ElementName = "id")]
        public int Id { get; set; }

        [XmlElement(ElementName = "url")]
        public string? Url { get; set; }

        [XmlElement(ElementName = "protocolType")]
        public string? ProtocolType { get; set; }

        [XmlElement(ElementName = "parameterFormatType")]
        public string? ParameterFormatType { get; set; }

        [XmlElement(ElementName = "addressingFormatType")]
        public string? AddressingFormatType { get; set; }

        [XmlElement(ElementName = "ipAddress")]
        public string? IpAddress { get; set; }

        [XmlElement(ElementName = "portNo")]
        public int PortNo { get; set; }

        /// <summary>
        /// This is kept untyped as object, so its content is not converted to any specific type
        /// here.
        /// </summary>
        [XmlElement(ElementName = "httpAuthenticationMethod")]
        public object? HttpAuthenticationMethod { get; set; }
    }
}
