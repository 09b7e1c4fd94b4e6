namespace Jalronor.Sdk.Ui.Primitives.Actions;

/// <summary>How strongly a button asks to be pressed; Secondary unless said.</summary>
public enum ButtonVariant
{
    Secondary,
    Primary,
}
