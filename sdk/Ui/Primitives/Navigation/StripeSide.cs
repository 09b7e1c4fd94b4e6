namespace Jalronor.Sdk.Ui.Primitives.Navigation;

/// <summary>The edge of the window a <see cref="VerticalStripe"/> stands on.</summary>
public enum StripeSide
{
    Left,
    Right,
}
