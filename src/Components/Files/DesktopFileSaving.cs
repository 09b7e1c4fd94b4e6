namespace Jalronor.Sdk.Desktop.Ui.Components.Files;

using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

/// <summary>
/// The desktop's answer to "save this file": it asks where, writes what the caller wrote, and
/// tells the user what happened, with the right way to do it on each host.
/// </summary>
public sealed class DesktopFileSaving
{
    private readonly IDispatcher _dispatcher;
    private readonly DesktopHostKind _host;
    private readonly WindowNotificationCentre _notifications;
    private readonly IStringLocalizer<DesktopFileSaving> _text;
    /// <summary>
    /// Started once, in the constructor. It never faults, because ManagerAsync turns any failure
    /// into FileManager.Other.
    /// </summary>
    private readonly Task<FileManager> _manager;

    public DesktopFileSaving(
        IDispatcher dispatcher,
        DesktopHostKind host,
        WindowNotificationCentre notifications,
        IStringLocalizer<DesktopFileSaving> text)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);
        ArgumentNullException.ThrowIfNull(notifications);
        ArgumentNullException.ThrowIfNull(text);

        _dispatcher = dispatcher;
        _host = host;
        _notifications = notifications;
        _text = text;

        // The lookup starts at construction, so a later save seldom waits for it.
        _manager = ManagerAsync();
    }

    /// <summary>
    /// Whether the app can show the user where the file landed. In a browser there is no
    /// folder to show, so there the "reveal" action is left out rather than shown where it
    /// would do nothing.
    /// </summary>
    public bool CanReveal => _host is not DesktopHostKind.Browser;

    /// <summary>The label of the action that shows the file in its folder.</summary>
    public string RevealLabel => _text[RevealKey];

    /// <summary>The unlocalized key of <see cref="RevealLabel"/>, for a page to hand on.</summary>
    public string RevealKey => RevealKeyOf(_manager.IsCompletedSuccessfully ? _manager.Result : FileManager.Other);

    /// <summary>The key of <see cref="RevealLabel"/> for a folder manager.</summary>
    internal static string RevealKeyOf(FileManager manager) => manager switch
    {
        FileManager.Explorer => "DesktopFileSaving_ShowInExplorer",
        FileManager.Finder => "DesktopFileSaving_RevealInFinder",
        _ => "DesktopFileSaving_ShowInFolder",
    };

    /// <summary>
    /// Completes once the system's folder manager is known: Explorer, Finder, or none. Until
    /// then the reveal action says the neutral "Show in folder".
    /// </summary>
    public Task Named => _manager;

    /// <summary>The label of the link that opens the file.</summary>
    public string OpenLabel => _text["DesktopFileSaving_Open"];

    /// <summary>
    /// Asks the user where to save, writes through what <paramref name="write"/> gives, and
    /// announces the result. Yields the path written, or nothing: the user cancelled, or the
    /// file could not be saved.
    /// </summary>
    public async Task<string?> SaveAsync(
        string suggestedName,
        FileKind kind,
        Func<Stream, CancellationToken, Task> write,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(suggestedName);
        ArgumentNullException.ThrowIfNull(kind);
        ArgumentNullException.ThrowIfNull(write);

        // Cancelled before asking: throws, and no notification is shown.
        cancellationToken.ThrowIfCancellationRequested();

        PickedFileSaved saved;

        // A cancellation on the caller's token propagates. Any other exception, including a
        // cancellation from some other token, becomes a failure notification.
        try
        {
            saved = await _dispatcher.SendAsync(
                new SaveToPickedFile { SuggestedName = suggestedName, Kind = kind, Write = write },
                cancellationToken);
        }
        catch (Exception problem) when (problem is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Names the file as the user would have seen it: "clip" becomes "clip" plus the kind's
            // first extension.
            ShowFailed(
                kind.Covers(suggestedName) ? suggestedName : suggestedName + kind.Extensions[0],
                FileSavingFailure.Of(problem));

            return null;
        }

        // A Failed outcome with no failure attached falls through and yields nothing, silently.
        if (saved.Outcome is PickedFileSavedOutcome.Failed && saved.Failure is { } failure)
        {
            ShowFailed(saved.Name, failure);

            return null;
        }

        // A cancelled pick, or a pick without a path, ends quietly: no notification.
        if (saved.Outcome is not PickedFileSavedOutcome.Picked || saved.Path is not { } path)
        {
            return null;
        }

        // The reveal action names the folder manager, so the notification waits until it is known.
        await Named;

        Say(path, text: null);

        return path;
    }

    /// <summary>
    /// Announces that a file was saved at a path of the app's own choosing. On the desktop the
    /// notification offers to reveal and to open the file; in a browser it only names the file
    /// that was downloaded.
    /// </summary>
    public void ShowSaved(string path, string? text = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        // In a browser there is no reveal action, so there is no label to wait for.
        if (_host is not DesktopHostKind.Browser && !_manager.IsCompleted)
        {
            // The reveal action names the folder manager: announce once it is known.
            SayOnceNamedAsync(path, text);
            return;
        }

        Say(path, text);
    }

    private async Task SayOnceNamedAsync(string path, string? text)
    {
        await Named;

        Say(path, text);
    }

    private void Say(string path, string? text)
    {
        // A browser tab has nothing to reveal: the notification names the downloaded file,
        // with no links.
        if (_host is DesktopHostKind.Browser)
        {
            _notifications.Show(new NotificationItem
            {
                Key = string.Empty,
                Kind = NotificationKind.Success,
                Title = _text["DesktopFileSaving_Downloaded", Path.GetFileName(path)],
                Text = text,
            });

            return;
        }

        _notifications.Show(new NotificationItem
        {
            Key = string.Empty,
            Kind = NotificationKind.Success,
            Title = _text["DesktopFileSaving_Saved", path],
            Text = text,
            Action = new NotificationAction
            {
                Label = RevealLabel,
                OnClick = EventCallback.Factory.Create(
                    this, () => RevealAsync(path, CancellationToken.None)),
            },
            Links = [
                new NotificationLink
                {
                    Label = OpenLabel,
                    OnClick = EventCallback.Factory.Create(this, () => OpenAsync(path, CancellationToken.None)),
                },
            ],
        });
    }

    /// <summary>
    /// Reports that the file <paramref name="name"/> could not be saved, saying why as far as
    /// <paramref name="failure"/> tells.
    /// </summary>
    public void ShowFailed(string name, FileSavingFailure failure)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(failure);

        // Only Unsupported uses the failure's own detail as the text. Only Other adds the detail
        // as the error, under the generic text.
        _notifications.Show(new NotificationItem
        {
            Key = string.Empty,
            Kind = NotificationKind.Danger,
            Title = _text["DesktopFileSaving_Failed", name],
            Text = failure.Kind switch
            {
                FileSavingFailureKind.DiskFull => _text["DesktopFileSaving_DiskFull"],
                FileSavingFailureKind.AccessDenied => _text["DesktopFileSaving_AccessDenied"],
                FileSavingFailureKind.PathTooLong => _text["DesktopFileSaving_PathTooLong"],
                FileSavingFailureKind.InUse => _text["DesktopFileSaving_InUse"],
                FileSavingFailureKind.Unsupported => failure.Detail!,
                _ => _text["DesktopFileSaving_Other"],
            },
            Error = failure.Kind is FileSavingFailureKind.Other ? failure.Detail : null,
        });
    }

    /// <summary>Shows the file at <paramref name="path"/> in the folder it is in.</summary>
    public Task RevealAsync(string path, CancellationToken cancellationToken)
        => ShowAsync(
            static (dispatcher, file, token) => dispatcher.SendAsync(new RevealFileInSystem(file), token),
            path,
            cancellationToken);

    /// <summary>Opens the file at <paramref name="path"/> in its default application.</summary>
    public Task OpenAsync(string path, CancellationToken cancellationToken)
        => ShowAsync(
            static (dispatcher, file, token) => dispatcher.SendAsync(new OpenFileInSystem(file), token),
            path,
            cancellationToken);

    /// <summary>
    /// The static lambdas capture nothing: the dispatcher and path are passed in.
    /// </summary>
    private async Task ShowAsync(
        Func<IDispatcher, string, CancellationToken, Task> show,
        string path,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            await show(_dispatcher, path, cancellationToken);
        }
        catch (Exception problem) when (problem is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // For a missing file or folder, the user gets a plain sentence instead of the
            // exception's message.
            var gone = problem is FileNotFoundException or DirectoryNotFoundException;

            _notifications.Show(new NotificationItem
            {
                Key = string.Empty,
                Kind = NotificationKind.Danger,
                Title = _text["DesktopFileSaving_OpenFailed", Path.GetFileName(path)],
                Text = gone ? _text["DesktopFileSaving_Gone", Path.GetDirectoryName(path) ?? path] : null,
                Error = gone ? null : problem.Message,
            });
        }
    }

    private async Task<FileManager> ManagerAsync()
    {
        try
        {
            // Only a value comes back, so the continuation need not return to the caller's
            // context.
            return await _dispatcher.QueryAsync(new GetFileManager(), CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Without an answer the reveal action keeps its neutral label.
            return FileManager.Other;
        }
    }
}
