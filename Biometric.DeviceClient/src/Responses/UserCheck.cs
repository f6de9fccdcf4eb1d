/*
 * Maps the login-check XML reply: a status value and text, an activation flag, a lock status
 * string and two integer timings. Xmlns is excluded from XML mapping, so only code sets it, and
 * Text takes loose character data under the root.
 */
using System.Xml.Serialization;

namespace Biometric.DeviceClient.Models.Responses
{
    [XmlRoot(ElementName = "userCheck", Namespace = "http://www.isapi.org/ver20/XMLSchema")]
    public class UserCheck
    {
        [XmlElement(ElementName = "statusValue")]
        public int StatusValue { get; set; }
        [XmlElement(ElementName = "statusString")]
        public string StatusString { get; set; }
        [XmlElement(ElementName = "isActivated")]
        public bool IsActivated { get; set; }
        [XmlElement(ElementName = "lockStatus")]
        public string LockStatus { get; set; }
        /// <summary>
        /// Both timing fields are ints, so an empty element here makes XmlSerializer throw rather
        /// than yield 0.
        /// </summary>
        [XmlElement(ElementName = "unlockTime")]
        public int UnlockTime { get; set; }
        [XmlElement(ElementName = "retryLoginTime")]
        public int RetryLoginTime { get; set; }
        [XmlAttribute(AttributeName = "version")]
        public double Version { get; set; }
        [XmlIgnore]
        public string Xmlns { get; set; }
        [XmlText]
        public string Text { get; set; }
    }
}
