/*
 * Saves, reads and forgets dialog sizes by key by turning each call into a dispatcher message: a
 * GetDialogSize query for reads, and KeepDialogSize or ForgetDialogSize commands for writes. The
 * class keeps no state besides the dispatcher. Width and Height are copied field by field between
 * the UI's DialogSize and the desktop-side size types.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Dialogs;
using Jalronor.Sdk.Ui.Components.Overlays;

namespace Jalronor.Sdk.Desktop.Ui.Components.Overlays;

/// <summary>
/// The default app-data-backed implementation of
/// <see cref="IDialogSizes"/>: each call travels through the dispatcher as a
/// query or command.
/// </summary>
public sealed class AppDataDialogSizes(IDispatcher dispatcher)
    : IDialogSizes
{
    /// <summary>
    /// Checked once at construction, so every method can use the dispatcher without a null check.
    /// </summary>
    private readonly IDispatcher _dispatcher =
        dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

    public const string FileName = "dialog-sizes.json";

    /// <inheritdoc />
    public async ValueTask<DialogSize?> ReadAsync(string key, CancellationToken cancellationToken = default)
    {
        // A blank key throws here, before any query is dispatched.
        ArgumentException.ThrowIfNullOrWhiteSpace(key);

        var read = await _dispatcher.QueryAsync(
            new GetDialogSize(key), cancellationToken).ConfigureAwait(false);

        // A null query result is passed on as null rather than as a default size.
        return read is null
            ? null
            : new()
            {
                Width = read.Width,
                Height = read.Height,
            };
    }

    /// <inheritdoc />
    public async ValueTask KeepAsync(string key, DialogSize size, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(size);

        // The command carries a new DesktopDialogSize, so later changes to the caller's size
        // object do not reach it.
        await _dispatcher.SendAsync(
            new KeepDialogSize(
                key,
                new DesktopDialogSize
                {
                    Width = size.Width,
                    Height = size.Height,
                }),
            cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async ValueTask ForgetAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);

        await _dispatcher.SendAsync(
            new ForgetDialogSize(key), cancellationToken).ConfigureAwait(false);
    }
}
