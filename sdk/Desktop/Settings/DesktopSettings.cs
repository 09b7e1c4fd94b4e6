using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>The desktop program's own settings, as the settings file keeps them.</summary>
public sealed record DesktopSettings
{
    public static readonly DesktopSettings Default = new();

    public DesktopTheme Theme { get; init; } = DesktopTheme.System;

    public DesktopDensity Density { get; init; } = DesktopDensity.Comfortable;

    /// <summary>The chosen language; <c>null</c> follows the system.</summary>
    public string? Culture { get; init; }

    public DesktopUpdateChannel UpdateChannel { get; init; } = DesktopUpdateChannel.Stable;
}

public enum DesktopTheme
{
    System,
    Light,
    Dark,
    LightWithLightHeader,
}

public enum DesktopDensity
{
    Comfortable,
    Compact,
}

public enum DesktopUpdateChannel
{
    Stable,
    Beta,
}

/// <summary>
/// The language the program starts in next (<see cref="InForce"/>) and the one the user chose
/// (<see cref="Chosen"/>, <c>null</c> for the system's).
/// </summary>
public sealed record CultureChoice(string InForce, string? Chosen);

/// <summary>Streams the settings at once, then again after each change.</summary>
public sealed record WatchDesktopSettings : IStreamQuery<DesktopSettings>;

/// <summary>Saves the theme, density and update channel; the language goes through <see cref="ChooseCulture"/>.</summary>
public sealed record SaveDesktopSettings(DesktopSettings Settings) : ICommand;

public sealed record GetCultureChoice : IQuery<CultureChoice?>;

/// <summary>Chooses the language the next start is in; <c>null</c> follows the system.</summary>
public sealed record ChooseCulture(string? Culture) : ICommand;

/// <summary>Streams where an unreadable settings file was set aside, <c>null</c> while none was.</summary>
public sealed record WatchSetAsideSettings : IStreamQuery<string?>;

public sealed record DismissSetAsideSettings : ICommand;
