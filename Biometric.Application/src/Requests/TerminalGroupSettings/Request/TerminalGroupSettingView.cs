/*
 * Display shape of one setting: its name and current value.
 */
namespace Biometric.Application.Requests.TerminalGroupSettings.Request
{
    public class TerminalGroupSettingView
    {
        public string Name { get; set; }
        public string Value { get; set; } = null!;
    }
}
