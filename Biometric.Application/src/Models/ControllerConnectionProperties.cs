using Biometric.Core.Models;

namespace Biometric.Application.Models
{
    /// <summary>
    /// A Hikvision terminal's connection and tuning, kept as JSON in the controller's Settings.
    /// </summary>
    public class HikvisionControllerConnectionProperties
    {
        public string Ip { get; set; } = null!;
        public int WebPort { get; set; }
        public int ApiPort { get; set; }
        public string Login { get; set; } = null!;
        public string Password { get; set; } = null!;
        public bool IsCustomAddressEnabled { get; set; }
        public string? ServerAddress { get; set; }
        public int ServerPort { get; set; }
        public string? SerialNumber { get; set; }
        public List<ButtonConfig>? Buttons { get; set; }
        public int Timeout { get; set; }
        public HikvisionEventStorageMode StorageMode { get; set; }
        public int EventStoragePeriod { get; set; }
        public int RecognitionInterval { get; set; }
        public int InependentSwipeInterval { get; set; }
        public bool? IsSendAddressEnabled { get; set; }
    }

    /// <summary>
    /// A ZK fingerprint sensor: its serial number, the computer it is plugged into and its threshold.
    /// </summary>
    public class ZKControllerConnectionProperties
    {
        public string? SerialNumber { get; set; }
        public string? ComputerName { get; set; }
        public int Threshold { get; set; }
    }

    /// <summary>
    /// An IronLogic controller, which POSTs its messages to the terminal server every Period seconds.
    /// </summary>
    public class IronLogicControllerConnectionProperties
    {
        public string Ip { get; set; } = null!;
        public string Login { get; set; } = null!;
        public string Password { get; set; } = null!;
        public int? Timeout { get; set; }
        public int? Period { get; set; }
        public bool IsCustomAddressEnabled { get; set; }
        public string? ServerAddress { get; set; }
        public int ServerPort { get; set; }
    }
}
