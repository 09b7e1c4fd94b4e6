using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>What an alert is about, shown by its mark.</summary>
public enum AlertKind
{
    Info,
    Question,
    Warning,
    Error,
}

/// <summary>The "do not ask again" box of an alert.</summary>
public sealed record AlertCheckbox
{
    public bool Checked { get; init; }

    public EventCallback<bool> CheckedChanged { get; init; }
}
