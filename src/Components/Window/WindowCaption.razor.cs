using Jalronor.Sdk.Desktop.Window;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Window;

/// <summary>
/// The window's drawn caption, whose buttons are in the style of the platform while the
/// host paints none, and with the picture of the buttons while the window mounts on the
/// theme.
/// </summary>
public sealed partial class WindowCaption
{
    /// <summary>
    /// The desktop window whose caption to draw.
    /// </summary>
    [CascadingParameter] private IDesktopWindow? CascadedWindow { get; set; }

    /// <summary>
    /// MacOS and Inline both yield "macos"; a null chrome draws no caption at all.
    /// </summary>
    private string? Chrome => DesktopWindows.ChromeOf(DesktopWindows.Of(CascadedWindow));
    /// <summary>
    /// Only the Inline chrome draws the traffic lights, as the host paints the real buttons.
    /// </summary>
    private bool DrawsThePicture => DesktopWindows.DrawsThePictureOfTheButtons(DesktopWindows.Of(CascadedWindow));
    private bool HasTheButtons => DesktopWindows.Of(CascadedWindow).Chrome == DesktopWindowChrome.Windows;
}
