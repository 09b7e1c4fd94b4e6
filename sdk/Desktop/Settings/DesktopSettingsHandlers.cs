using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Settings;

public sealed class WatchDesktopSettingsHandler(DesktopSettingsFile file)
    : IStreamQueryHandler<WatchDesktopSettings, DesktopSettings>
{
    public IAsyncEnumerable<DesktopSettings> HandleAsync(WatchDesktopSettings query, CancellationToken cancellationToken) =>
        file.WatchAsync(cancellationToken);
}

public sealed class SaveDesktopSettingsHandler(DesktopSettingsFile file) : ICommandHandler<SaveDesktopSettings>
{
    /// <summary>
    /// Saving never changes the culture. The stored one is kept and only ChooseCulture sets it.
    /// </summary>
    public Task HandleAsync(SaveDesktopSettings command, CancellationToken cancellationToken) =>
        file.ChangeAsync(kept => kept with
        {
            Settings = command.Settings with { Culture = kept.Settings.Culture },
        }, cancellationToken);
}

public sealed class GetCultureChoiceHandler(DesktopSettingsFile file) : IQueryHandler<GetCultureChoice, CultureChoice?>
{
    public async Task<CultureChoice?> HandleAsync(GetCultureChoice query, CancellationToken cancellationToken)
    {
        DesktopSettings settings = (await file.ReadAsync(cancellationToken)).Settings;
        // The first value is the culture CultureOf derives from the settings; the second is the
        // stored choice as it stands.
        return new CultureChoice(DesktopSettingsFile.CultureOf(settings), settings.Culture);
    }
}

public sealed class ChooseCultureHandler(DesktopSettingsFile file) : ICommandHandler<ChooseCulture>
{
    public Task HandleAsync(ChooseCulture command, CancellationToken cancellationToken) =>
        file.ChangeAsync(kept => kept with { Settings = kept.Settings with { Culture = command.Culture } }, cancellationToken);
}

public sealed class WatchSetAsideSettingsHandler(DesktopSettingsSetAside setAside)
    : IStreamQueryHandler<WatchSetAsideSettings, string?>
{
    public async IAsyncEnumerable<string?> HandleAsync(WatchSetAsideSettings query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The channel is unbounded, so TryWrite never blocks the code raising Changed.
        Channel<string?> changes = Channel.CreateUnbounded<string?>();
        void Tell() => changes.Writer.TryWrite(setAside.Path);
        // The handler subscribes before the first value is read, so no change between the two is
        // lost.
        setAside.Changed += Tell;
        try
        {
            yield return setAside.Path;
            while (true)
            {
                yield return await changes.Reader.ReadAsync(cancellationToken);
            }
        }
        finally
        {
            // This runs when the enumeration is disposed or cancelled, so an abandoned watcher
            // stops being told.
            setAside.Changed -= Tell;
        }
    }
}

public sealed class DismissSetAsideSettingsHandler(DesktopSettingsSetAside setAside) : ICommandHandler<DismissSetAsideSettings>
{
    public Task HandleAsync(DismissSetAsideSettings command, CancellationToken cancellationToken)
    {
        setAside.Dismiss();
        return Task.CompletedTask;
    }
}
