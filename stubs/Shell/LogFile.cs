// Stand-in for the native shell's log file: the file the setting Stubs:LogFile names, or none.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Logs;
using Microsoft.Extensions.Configuration;

namespace Jalronor.Sdk.Stubs.Shell;

public sealed class LogFile(IConfiguration configuration) : IQueryHandler<GetDesktopLogFile, DesktopLogFile?>
{
    public Task<DesktopLogFile?> HandleAsync(GetDesktopLogFile query, CancellationToken cancellationToken)
        => Task.FromResult(configuration["Stubs:LogFile"] is { Length: > 0 } path ? new DesktopLogFile(Path.GetFullPath(path)) : null);
}
