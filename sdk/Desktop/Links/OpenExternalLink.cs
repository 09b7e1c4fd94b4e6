using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Links;

/// <summary>Opens <paramref name="Address"/> in the system's browser.</summary>
public sealed record OpenExternalLink(Uri Address) : ICommand;
