/*
 * A setting row whose name must be set at creation, with an optional value and its source.
 */
namespace Biometric.Core.Models;

public class Setting
{
    public int InternalId { get; set; }
    public int Id { get; set; }
    public required string Name { get; set; }
    public string? Value { get; set; }
    public SettingSource Source { get; set; }

    public override string ToString()
    {
        // A null Value prints as nothing, for example: Name Threshold, Value .
        return "Name " + Name + ", Value " + Value;
    }
}
