/*
 * Keeps each dialog's last size, by key, in one JSON file of the data folder. A read loads the
 * whole dictionary and picks one key. Keeping and forgetting go through ChangeAsync, which reads,
 * changes and rewrites the whole file under a gate shared by every instance, so two changes within
 * the process can't lose each other's entry. An unreadable file reads as empty, so the next change
 * replaces it.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Dialogs;

/// <summary>The size a dialog was left at, in CSS pixels.</summary>
public sealed record DesktopDialogSize
{
    public int Width { get; init; }

    public int Height { get; init; }
}

/// <summary>The size kept under <paramref name="Key"/>; <c>null</c> where none is.</summary>
public sealed record GetDialogSize(string Key) : IQuery<DesktopDialogSize?>;

public sealed record KeepDialogSize(string Key, DesktopDialogSize Size) : ICommand;

public sealed record ForgetDialogSize(string Key) : ICommand;

/// <summary>The dialog sizes, kept in dialog-sizes.json of the per-user data folder.</summary>
public sealed class DialogSizesFile(DesktopDataFolder folder)
    : IQueryHandler<GetDialogSize, DesktopDialogSize?>, ICommandHandler<KeepDialogSize>, ICommandHandler<ForgetDialogSize>
{
    public const string FileName = "dialog-sizes.json";

    /// <summary>
    /// The gate is static because the handler is registered transient, and a gate per instance
    /// would let two instances interleave their read and write.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    /// <summary>
    /// A key that isn't kept gives null, and keys compare case-sensitively.
    /// </summary>
    public async Task<DesktopDialogSize?> HandleAsync(GetDialogSize query, CancellationToken cancellationToken) =>
        (await ReadAsync(cancellationToken)).GetValueOrDefault(query.Key);

    public Task HandleAsync(KeepDialogSize command, CancellationToken cancellationToken) =>
        ChangeAsync(sizes => sizes[command.Key] = command.Size, cancellationToken);

    /// <summary>
    /// Forgetting a key that isn't kept still rewrites the file, unchanged.
    /// </summary>
    public Task HandleAsync(ForgetDialogSize command, CancellationToken cancellationToken) =>
        ChangeAsync(sizes => sizes.Remove(command.Key), cancellationToken);

    private async Task<Dictionary<string, DesktopDialogSize>> ReadAsync(CancellationToken cancellationToken)
    {
        try
        {
            return await folder.ReadAsync<Dictionary<string, DesktopDialogSize>>(FileName, cancellationToken) ?? [];
        }
        catch (System.Text.Json.JsonException)
        {
            // Sizes are only a convenience: an unreadable file counts as none kept.
            return [];
        }
    }

    private async Task ChangeAsync(Action<Dictionary<string, DesktopDialogSize>> change, CancellationToken cancellationToken)
    {
        // Reads outside a change aren't gated; they rely on WriteAsync replacing the file whole
        // through its renamed copy.
        await Gate.WaitAsync(cancellationToken);
        try
        {
            Dictionary<string, DesktopDialogSize> sizes = await ReadAsync(cancellationToken);
            change(sizes);
            await folder.WriteAsync(FileName, sizes, cancellationToken);
        }
        finally
        {
            Gate.Release();
        }
    }
}
