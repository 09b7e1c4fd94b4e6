namespace Jalronor.Sdk.Ui;

/// <summary>A key with its modifiers; <see cref="Command"/> is Cmd on macOS and Ctrl elsewhere.</summary>
public sealed record KeyShortcut
{
    public required string Key { get; init; }

    public bool Command { get; init; }

    public bool Shift { get; init; }
}
