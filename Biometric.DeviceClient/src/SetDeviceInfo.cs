/*
 * Writes only the device name and ID under the same DeviceInfo root and namespace as the read
 * model. XmlSerializer leaves out a null DeviceName but always writes deviceID.
 */
using System.Xml.Serialization;

namespace Biometric.DeviceClient.Models
{
    [XmlRoot(ElementName = "DeviceInfo", Namespace = "http://www.isapi.org/ver20/XMLSchema")]
    public class SetDeviceInfo
    {
        [XmlElement(ElementName = "deviceName")]
        public string? DeviceName { get; set; }

        [XmlElement(ElementName = "deviceID")]
        public int DeviceID { get; set; }
    }
}
