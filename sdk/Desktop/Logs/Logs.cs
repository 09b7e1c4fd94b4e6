using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Logs;

/// <summary>The file the program logs to.</summary>
public sealed record DesktopLogFile(string Path);

/// <summary>The file the program logs to; null when it keeps no log.</summary>
public sealed record GetDesktopLogFile : IQuery<DesktopLogFile?>;
