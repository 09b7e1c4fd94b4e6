namespace Jalronor.Sdk.Desktop;

/// <summary>What runs the program's pages: its own desktop window, a browser, or the demo.</summary>
public enum DesktopHostKind
{
    Desktop,
    Browser,
    Demo,
}
