// Stand-in for the native shell's files: a browser tab has no folder manager to name and nothing
// of the server's to reveal; a file saved is downloaded by the browser; a file to open is the one
// the setting Stubs:FileToOpen names, or none, as if the picker was cancelled.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Stubs.Shell;

public sealed class BrowserFiles(IJSRuntime scripts, IConfiguration configuration, ILogger<BrowserFiles> log)
    : IQueryHandler<GetFileManager, FileManager>,
      IQueryHandler<PickFileToOpen, string?>,
      ICommandHandler<SaveToPickedFile, PickedFileSaved>,
      ICommandHandler<RevealFileInSystem>
{
    public const string Script = "./_content/Jalronor.Sdk.Stubs/download.js";

    public Task<FileManager> HandleAsync(GetFileManager query, CancellationToken cancellationToken)
        => Task.FromResult(FileManager.Other);

    public Task<string?> HandleAsync(PickFileToOpen query, CancellationToken cancellationToken)
        => Task.FromResult(configuration["Stubs:FileToOpen"] is { Length: > 0 } path
            && query.Kinds.Any(kind => kind.Covers(path)) ? Path.GetFullPath(path) : null);

    public async Task<PickedFileSaved> HandleAsync(SaveToPickedFile command, CancellationToken cancellationToken)
    {
        string name = command.Kind.Covers(command.SuggestedName) ? command.SuggestedName : command.SuggestedName + command.Kind.Extensions[0];
        using var written = new MemoryStream();
        try
        {
            await command.Write(written, cancellationToken);
        }
        catch (Exception problem) when (problem is not OperationCanceledException)
        {
            return new PickedFileSaved(PickedFileSavedOutcome.Failed, name, Failure: FileSavingFailure.Of(problem));
        }

        written.Position = 0;
        await using var module = await scripts.InvokeAsync<IJSObjectReference>("import", cancellationToken, Script);
        using var content = new DotNetStreamReference(written, leaveOpen: true);
        string address = await module.InvokeAsync<string>("receive", cancellationToken, content);
        await module.InvokeVoidAsync("download", cancellationToken, name, address);
        return new PickedFileSaved(PickedFileSavedOutcome.Picked, name, Path: name);
    }

    public Task HandleAsync(RevealFileInSystem command, CancellationToken cancellationToken)
    {
        log.LogInformation("A browser tab has no folder to show {Path} in.", command.Path);
        return Task.CompletedTask;
    }
}
