/*
 * Configuration of one named button: the controller action it triggers and the label it shows;
 * ToString formats all three.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public sealed class ButtonConfig
{
    public string Name { get; set; } = null!;
    public ControllerEventActionType ActionType { get; set; }
    public ButtonLabelType Label { get; set; }

    public override string ToString() => $"{Name} (Action: {ActionType}, Label: {Label})";
}
