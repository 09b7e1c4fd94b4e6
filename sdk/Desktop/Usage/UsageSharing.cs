using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Usage;

/// <summary>Whether the user shares usage; <c>null</c> where the program collects none.</summary>
public sealed record GetUsageSharing : IQuery<bool?>;

/// <summary>
/// Setting this always stores true or false, replacing a stored null.
/// </summary>
public sealed record SetUsageSharing(bool Shares) : ICommand;

public sealed class GetUsageSharingHandler(DesktopSettingsFile file) : IQueryHandler<GetUsageSharing, bool?>
{
    /// <summary>
    /// The stored value is passed on as it is, so a null stays null.
    /// </summary>
    public async Task<bool?> HandleAsync(GetUsageSharing query, CancellationToken cancellationToken) =>
        (await file.ReadAsync(cancellationToken)).SharesUsage;
}

public sealed class SetUsageSharingHandler(DesktopSettingsFile file) : ICommandHandler<SetUsageSharing>
{
    public Task HandleAsync(SetUsageSharing command, CancellationToken cancellationToken) =>
        file.ChangeAsync(kept => kept with { SharesUsage = command.Shares }, cancellationToken);
}
