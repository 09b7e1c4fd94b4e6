using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>Keeps the welcome's language and title for the next start's splash.</summary>
public sealed record KeepLastWelcome(string Language, string Title) : ICommand;

/// <summary>Drops the welcome kept for the next start.</summary>
public sealed record ForgetLastWelcome : ICommand;
