/*
 * Combines the SkippableConfirmation services an app registers with the confirmation keys the user
 * chose to skip, which are kept in the desktop settings file. GetConfirmationsHandler reads that
 * file to build DesktopConfirmationChoices. The skip and ask-again handlers rewrite the file's key
 * list through ChangeAsync.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>A question the program asks before an action, known by its key.</summary>
public sealed record DesktopConfirmation(string Key);

/// <summary>
/// A confirmation an app lets the user skip, registered as a service; its label and hint are keys
/// of the texts of <see cref="Labels"/>.
/// </summary>
public sealed record SkippableConfirmation
{
    public required DesktopConfirmation Confirmation { get; init; }

    public required Type Labels { get; init; }

    public required string Label { get; init; }

    public string? Hint { get; init; }
}

/// <summary>The skippable confirmations and which of them the user chose not to be asked.</summary>
public sealed class DesktopConfirmationChoices(IReadOnlyList<SkippableConfirmation> skippable, IReadOnlySet<string> skipped)
{
    public IReadOnlyList<SkippableConfirmation> Skippable { get; } = skippable;

    /// <summary>
    /// Confirmations match by their Key string, compared ordinally, not by record instance.
    /// </summary>
    public bool CanSkip(DesktopConfirmation confirmation) =>
        Skippable.Any(entry => entry.Confirmation.Key == confirmation.Key);

    /// <summary>
    /// A skipped key still gets asked when no registered SkippableConfirmation declares it, so a
    /// key kept in the file but not declared by any service has no effect.
    /// </summary>
    public bool ShouldAsk(DesktopConfirmation confirmation) =>
        !(CanSkip(confirmation) && skipped.Contains(confirmation.Key));
}

public sealed record GetConfirmations : IQuery<DesktopConfirmationChoices>;

public sealed record SkipConfirmation(DesktopConfirmation Confirmation) : ICommand;

public sealed record AskConfirmationAgain(DesktopConfirmation Confirmation) : ICommand;

public sealed class GetConfirmationsHandler(DesktopSettingsFile file, IEnumerable<SkippableConfirmation> declared)
    : IQueryHandler<GetConfirmations, DesktopConfirmationChoices>
{
    public async Task<DesktopConfirmationChoices> HandleAsync(GetConfirmations query, CancellationToken cancellationToken)
    {
        DesktopSettingsFile.Kept kept = await file.ReadAsync(cancellationToken);
        // The skipped set uses ordinal comparison to match the == used in CanSkip.
        return new DesktopConfirmationChoices([.. declared],
            new HashSet<string>(kept.SkippedConfirmations, StringComparer.Ordinal));
    }
}

public sealed class SkipConfirmationHandler(DesktopSettingsFile file) : ICommandHandler<SkipConfirmation>
{
    public Task HandleAsync(SkipConfirmation command, CancellationToken cancellationToken) =>
        file.ChangeAsync(kept => kept with
        {
            SkippedConfirmations = [.. kept.SkippedConfirmations.Append(command.Confirmation.Key).Distinct()],
        }, cancellationToken);
}

public sealed class AskConfirmationAgainHandler(DesktopSettingsFile file) : ICommandHandler<AskConfirmationAgain>
{
    public Task HandleAsync(AskConfirmationAgain command, CancellationToken cancellationToken) =>
        file.ChangeAsync(kept => kept with
        {
            SkippedConfirmations = [.. kept.SkippedConfirmations.Where(key => key != command.Confirmation.Key)],
        }, cancellationToken);
}
