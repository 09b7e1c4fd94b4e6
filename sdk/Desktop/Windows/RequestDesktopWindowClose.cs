using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>Asks the host to close this window; the host decides, after asking about unsaved work.</summary>
public sealed record RequestDesktopWindowClose : ICommand;
