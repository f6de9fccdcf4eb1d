using Biometric.Core.Enums;

namespace Biometric.Application.Requests.Licenses.Request
{
    /// <summary>
    /// A licence as a screen shows it (the payload of ILicenseChangedNotificator).
    /// </summary>
    public class LicenseView
    {
        public LicenseModuleId LicenseCode { get; set; }
        public int Total { get; set; }
        public int Used { get; set; }
    }
}
