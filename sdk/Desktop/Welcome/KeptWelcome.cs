using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>
/// Keeps the welcome's language and title in the data folder's last-welcome.json, which the next
/// start's splash shows; forgetting deletes it.
/// </summary>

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
