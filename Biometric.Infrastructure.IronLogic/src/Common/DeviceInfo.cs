/*
 * Pairs a device serial number with its Model kind, without any JSON mapping.
 */
namespace Biometric.Infrastructure.IronLogic.Models.Common
{
    public class DeviceInfo
    {
        public Model Model { get; set; }

        public string SerialNumber { get; set; }
    }

    public enum Model
    {
        /// <summary>
        /// Zero is the enum default, so a DeviceInfo whose Model is never set reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0,
        WIFI = 1,
        BT = 2
    }
}
