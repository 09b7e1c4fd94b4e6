namespace Jalronor.Sdk.Desktop.Ui.Components.Window;

/// <summary>
/// The traffic lights of the window with its own macOS chrome, decoration of the title
/// region while the host paints the buttons itself.
/// </summary>
public sealed partial  class MacOSTrafficLights
{
}
