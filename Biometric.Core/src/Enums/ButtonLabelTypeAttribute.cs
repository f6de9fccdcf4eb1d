namespace Biometric.Core.Enums;

/// <summary>
/// The label a terminal button shows for the marked action.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ButtonLabelTypeAttribute(ButtonLabelType labelType) : Attribute
{
    public ButtonLabelType LabelType { get; } = labelType;
}
