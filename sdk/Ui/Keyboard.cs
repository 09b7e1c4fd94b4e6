using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui;

/// <summary>The shortcuts of the machine the user types on: Cmd on macOS, Ctrl elsewhere.</summary>
public sealed class Keyboard
{
    /// <param name="isMac">Whether the user types on a Mac; this machine's system when null.</param>
    public Keyboard(bool? isMac = null)
    {
        IsMac = isMac ?? OperatingSystem.IsMacOS();
        ForScripts = new { isMac = IsMac, create = "n", find = "f", quit = "q" };
    }

    public bool IsMac { get; }

    /// <summary>What the scripts need to claim the shortcuts: the platform and each shortcut's key.</summary>
    public object ForScripts { get; }

    /// <summary>Cmd/Ctrl+N.</summary>
    public bool Creates(KeyboardEventArgs key) => Commands(key, "n", shift: false);

    /// <summary>Cmd/Ctrl+F.</summary>
    public bool Finds(KeyboardEventArgs key) => Commands(key, "f", shift: false);

    /// <summary>Cmd/Ctrl+Shift+'.</summary>
    public bool Maximizes(KeyboardEventArgs key) => Commands(key, "'", shift: true) || Commands(key, "\"", shift: true);

    /// <summary>Cmd/Ctrl+Q.</summary>
    public bool Quits(KeyboardEventArgs key) => Commands(key, "q", shift: false);

    /// <summary>Cmd/Ctrl+, (comma).</summary>
    public bool OpensSettings(KeyboardEventArgs key) => Commands(key, ",", shift: false);

    /// <summary>Cmd/Ctrl+Shift+PageUp moves a tab back (−1), PageDown on (+1); 0 for any other key.</summary>
    public int TabMoveStep(KeyboardEventArgs key)
        => !HoldsCommand(key) || !key.ShiftKey || key.AltKey ? 0
            : key.Key switch { "PageUp" => -1, "PageDown" => 1, _ => 0 };

    /// <summary>Whether a click adds to a selection or takes from it: Cmd-click on macOS, Ctrl-click elsewhere.</summary>
    public bool Toggles(MouseEventArgs click) => IsMac ? click.MetaKey : click.CtrlKey;

    /// <summary>How the shortcut is written in a menu: ⌘⇧N on macOS, Ctrl+Shift+N elsewhere.</summary>
    public string Write(KeyShortcut shortcut)
    {
        string key = shortcut.Key.ToUpperInvariant();
        return IsMac
            ? (shortcut.Shift ? "⇧" : string.Empty) + (shortcut.Command ? "⌘" : string.Empty) + key
            : (shortcut.Command ? "Ctrl+" : string.Empty) + (shortcut.Shift ? "Shift+" : string.Empty) + key;
    }

    private bool HoldsCommand(KeyboardEventArgs key) => IsMac ? key.MetaKey && !key.CtrlKey : key.CtrlKey && !key.MetaKey;

    private bool Commands(KeyboardEventArgs key, string letter, bool shift)
        => HoldsCommand(key) && key.ShiftKey == shift && !key.AltKey
            && string.Equals(key.Key, letter, StringComparison.OrdinalIgnoreCase);
}
