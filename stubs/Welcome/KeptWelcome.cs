// Stand-in for the native shell's memory of the welcome, which its splash shows at the next start:
// the language and title are kept in the data folder's last-welcome.json, and forgetting deletes it.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Welcome;

namespace Jalronor.Sdk.Stubs.Welcome;

public sealed class KeptWelcome(DesktopDataFolder folder) : ICommandHandler<KeepLastWelcome>, ICommandHandler<ForgetLastWelcome>
{
    private const string Name = "last-welcome.json";

    public Task HandleAsync(KeepLastWelcome command, CancellationToken cancellationToken) =>
        folder.WriteAsync(Name, command, cancellationToken);

    public Task HandleAsync(ForgetLastWelcome command, CancellationToken cancellationToken)
    {
        if (File.Exists(folder.FileOf(Name)))
        {
            folder.Delete(Name);
        }

        return Task.CompletedTask;
    }
}
