using Jalronor.Sdk.Desktop.Window;

namespace Jalronor.Sdk.Desktop.Ui.Components.Window;

/// <summary>
/// Helpers around the desktop window, shared by the parts of the desktop's chrome of the
/// host.
/// </summary>
internal static class DesktopWindows
{
    /// <summary>
    /// The desktop window to paint the chrome of, the chromeless window when none is
    /// cascaded.
    /// </summary>
    public static IDesktopWindow Of(IDesktopWindow? cascaded)
        => cascaded ?? ChromelessDesktopWindow.Instance;

    /// <summary>
    /// Whether the window has the chrome of the macOS or the Windows platform.
    /// </summary>
    public static bool IsDragged(IDesktopWindow window) => window.Chrome switch
    {
        DesktopWindowChrome.MacOS or DesktopWindowChrome.Windows => true,
        _ => false
    };

    /// <summary>
    /// The buttons of the window are the picture of the host's itself, not the controls
    /// of the application.
    /// </summary>
    public static bool DrawsThePictureOfTheButtons(IDesktopWindow window)
        => window.Chrome == DesktopWindowChrome.Inline;

    /// <summary>
    /// The style of the buttons of the window, in the style of the platform, or
    /// <see langword="null"/> when the host paints them and the application needs none.
    /// </summary>
    public static string? ChromeOf(IDesktopWindow window) => window.Chrome switch
    {
        DesktopWindowChrome.MacOS or DesktopWindowChrome.Inline => "macos",
        DesktopWindowChrome.Windows => "windows",
        _ => null
    };
}
