using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>A version of the program the feed offers, and whether it has to be downloaded first.</summary>
public sealed record DesktopUpdate(string Version, DesktopUpdateMode Mode);

public enum DesktopUpdateMode
{
    /// <summary>The update is still to be downloaded.</summary>
    Download,

    /// <summary>The update is at hand: applying it restarts the program.</summary>
    Restart,
}

/// <summary>The update on offer and how far applying it has come.</summary>
public sealed record OfferedDesktopUpdate
{
    public required DesktopUpdate Update { get; init; }

    public string? Notes { get; init; }

    public bool Mandatory { get; init; }

    public bool Downloading { get; init; }

    public bool Restarting { get; init; }

    public bool Failed { get; init; }

    /// <summary>How much of the download is done, in percent.</summary>
    public int Progress { get; init; }
}

public sealed record DesktopUpdateOfferState
{
    public OfferedDesktopUpdate? Offered { get; init; }

    public string? CurrentVersion { get; init; }

    public DateTimeOffset? LastChecked { get; init; }
}

public enum DesktopUpdateCheckOutcome
{
    UpdateAvailable,
    UpToDate,
    Failed,
}

public sealed record DesktopUpdateCheck(DesktopUpdateCheckOutcome Outcome, DesktopUpdate? Update = null);

/// <summary>A release the update feed offers.</summary>
public sealed record DesktopUpdateRelease
{
    public required DesktopUpdate Update { get; init; }

    public string? Notes { get; init; }

    public bool Mandatory { get; init; }
}

/// <summary>The update server and installer of the native shell.</summary>
public interface IDesktopUpdateFeed
{
    /// <summary>The newest release of <paramref name="channel"/>; <c>null</c> where there is none.</summary>
    Task<DesktopUpdateRelease?> LatestAsync(Settings.DesktopUpdateChannel channel, CancellationToken cancellationToken);

    Task DownloadAsync(DesktopUpdate update, IProgress<int> progress, CancellationToken cancellationToken);

    /// <summary>Installs the downloaded update and restarts the program onto it.</summary>
    Task RestartOntoAsync(DesktopUpdate update, CancellationToken cancellationToken);
}

/// <summary>Streams the offer now, then after each change.</summary>
public sealed record WatchDesktopUpdateOffer : IStreamQuery<DesktopUpdateOfferState>;

/// <summary>Checks the feed now and then every few hours, once per program.</summary>
public sealed record StartDesktopUpdateChecks : ICommand;

public sealed record CheckForDesktopUpdate : ICommand<DesktopUpdateCheck>;

/// <summary>Downloads the offered update where it still has to be, then restarts onto it.</summary>
public sealed record ApplyDesktopUpdate : ICommand;

/// <summary>Puts an optional offer away until a newer version comes.</summary>
public sealed record DismissDesktopUpdate : ICommand;

public sealed record GetDesktopVersionRunning : IQuery<string>;
