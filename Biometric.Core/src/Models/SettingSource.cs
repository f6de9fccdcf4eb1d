/*
 * Three levels a setting can come from; Terminal has value 0, so it is the default of an unset
 * field.
 */
namespace Biometric.Core.Models;

public enum SettingSource
{
    Terminal,
    TerminalGroup,
    Organization
}
