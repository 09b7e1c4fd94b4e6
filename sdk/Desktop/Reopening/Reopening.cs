using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>Whether this install is registered with the system at all, and whether it opens at sign-in.</summary>
public sealed record ReopeningChoice(bool Registered, bool AtStart);

public sealed record GetReopening : IQuery<ReopeningChoice?>;

public sealed record ChooseReopening(bool AtStart) : ICommand;

/// <summary>The system's list of programs that open at sign-in (the native shell's).</summary>
public interface ISignInRegistration
{
    Task<ReopeningChoice> ReadAsync(CancellationToken cancellationToken);

    Task SetAsync(bool atStart, CancellationToken cancellationToken);
}

/// <summary>Reads the registration; <c>null</c> where the host has none to offer.</summary>
public sealed class GetReopeningHandler(ISignInRegistration? registration = null)
    : IQueryHandler<GetReopening, ReopeningChoice?>
{
    public async Task<ReopeningChoice?> HandleAsync(GetReopening query, CancellationToken cancellationToken) =>
        registration is null ? null : await registration.ReadAsync(cancellationToken);
}

public sealed class ChooseReopeningHandler(ISignInRegistration? registration = null) : ICommandHandler<ChooseReopening>
{
    public Task HandleAsync(ChooseReopening command, CancellationToken cancellationToken) =>
        registration?.SetAsync(command.AtStart, cancellationToken)
        ?? throw new NotSupportedException("This host can't open the program at sign-in.");
}
