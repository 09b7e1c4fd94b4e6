using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Links;

/// <summary>Opens <paramref name="Address"/> in the system's browser.</summary>
public sealed record OpenExternalLink(Uri Address) : ICommand;

/// <summary>
/// Passes the address on unchanged and finishes when IExternalLinks.OpenAsync finishes;
/// cancellation goes with it.
/// </summary>
public sealed class OpenExternalLinkHandler(IExternalLinks links) : ICommandHandler<OpenExternalLink>
{
    public Task HandleAsync(OpenExternalLink command, CancellationToken cancellationToken) =>
        links.OpenAsync(command.Address, cancellationToken);
}
