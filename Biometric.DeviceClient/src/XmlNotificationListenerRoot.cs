/*
 * Wraps the notification host list. Each repeated HttpHostNotification child element becomes one
 * XmlNotificationListener, in document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Biometric.DeviceClient.Models;

namespace Biometric.DeviceClient.Models
{
    [XmlRoot(ElementName = "HttpHostNotificationList")]
    public class XmlNotificationListenerRoot
    {
        [XmlElement(ElementName = "HttpHostNotification")]
        public List<XmlNotificationListener> HttpHostNotification { get; set; }
    }
}
