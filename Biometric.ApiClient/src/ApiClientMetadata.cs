/*
 * Plain settable string holder describing the calling terminal, its group, application version,
 * Windows user and host; each property starts null.
 */
namespace Biometric.ApiClient
{
    public class ApiClientMetadata
    {
        public string TerminalId { get; set; }
        public string TerminalGroupId { get; set; }
        public string ApplicationVersion { get; set; }
        public string WindowsUser { get; set; }
        public string Hostname { get; set; }
    }
}
