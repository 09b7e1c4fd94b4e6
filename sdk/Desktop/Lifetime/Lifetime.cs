using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Asks the host to quit the program.</summary>
public sealed record RequestDesktopClose : ICommand;

/// <summary>Asks the host to quit and start the program again; throws an IOException when it can not.</summary>
public sealed record RequestDesktopRelaunch : ICommand;

/// <summary>Whether the host can start the program again.</summary>
public sealed record GetDesktopRelaunch : IQuery<bool>;
