/*
 * Shows two kinds of window notification: a warning when settings were set aside at some path, and
 * an info notice for an offered desktop update. OnInitialized subscribes to dispatcher watches.
 * Their callbacks store the latest values in fields and call LayOut, which rebuilds the observed
 * state the markup reads. Built lists are cached against the inputs they came from, so unchanged
 * inputs keep the same list instances. User actions go out as dispatcher commands, while the open
 * release notes and the expansion state stay local.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.OAuth;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Ui.Components.Feedback;

public sealed partial class WindowNotifications : ComponentBase, IDisposable
{
    /// <summary>
    /// Cancelled in Dispose to end the watches started in OnInitialized.
    /// </summary>
    private readonly CancellationTokenSource _gone = new();
    /// <summary>
    /// Compared by reference, so any Around passed to Set counts as a change; LayOut therefore
    /// calls Set only when a list instance was replaced.
    /// </summary>
    private readonly ObservedState<Around> _around = new(Around.None, ReferenceEqualityComparer.Instance);
    private readonly ObservedState<OfferShown> _offer = new(OfferShown.None);
    private const string TheUpdate = "desktop-update";
    private const string TheSettingsSetAside = "desktop-settings-set-aside";
    /// <summary>
    /// Latest set-aside path reported by the watch, or null when there is none; _offered likewise
    /// holds the latest offer state.
    /// </summary>
    private string? _setAside;
    private DesktopUpdateOfferState? _offered;
    private bool _offerExpanded;
    /// <summary>
    /// The inputs the current Before and After lists were built from; LayOut compares against them
    /// to decide whether to rebuild.
    /// </summary>
    private string? _noticeOf;
    private OfferedDesktopUpdate? _afterOf;
    private bool _afterExpanded;

    /// <summary>The application's product name, for the update alert and release-notes sheet.</summary>
    [Parameter, EditorRequired]
    public required string Product { get; set; }

    /// <summary>Whether the stack sits above a status bar instead of anchoring to the window edge.</summary>
    [Parameter]
    public bool AboveStatusBar { get; set; }

    /// <summary>The element focus moves to when a notification is dismissed.</summary>
    [Parameter]
    public string? FocusFallback { get; set; }
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    [CascadingParameter] private DesktopHostKind Host { get; set; }
    [Inject] private ILogger<WindowNotifications> Log { get; set; } = null!;
    [Inject] private WindowCopying Copying { get; set; } = null!;
    [Inject] private IStringLocalizer<WindowNotifications> Text { get; set; } = null!;
    [Inject] private IStringLocalizer<OfferedUpdateAction> Actions { get; set; } = null!;

    public void Dispose()
    {
        _gone.Cancel();
        _gone.Dispose();
    }

    /// <summary>
    /// Each watch callback goes through InvokeAsync, so field updates and LayOut run on the
    /// component's renderer context rather than on the watch's thread.
    /// </summary>
    protected override void OnInitialized()
    {
        var ct = _gone.Token;
        Watches.FollowAsync<string?>(Dispatcher, new WatchSetAsideSettings(), path => InvokeAsync(() =>
        {
            _setAside = path;
            LayOut();
        }), Log, _ => Task.CompletedTask, ct);
        // The set-aside watch starts before this return, so a browser host still gets that warning
        // but never starts update checks or watches the offer.
        if (Host == DesktopHostKind.Browser)
            return;
        // The returned task is discarded, so initialisation does not wait on the checks.
        _ = Dispatcher.SendAsync(new StartDesktopUpdateChecks(), ct);
        Watches.FollowAsync<DesktopUpdateOfferState>(Dispatcher, new WatchDesktopUpdateOffer(), offered => InvokeAsync(() =>
        {
            _offered = offered;
            LayOut();
        }), Log, _ => Task.CompletedTask, ct);
    }

    private void LayOut()
    {
        var offered = _offered?.Offered;
        // An offer counts as mandatory only when a current version is also known; without one it
        // shows as an ordinary notification.
        var mandatory = offered is { Mandatory: true } && _offered?.CurrentVersion is not null;
        _offer.Set(new OfferShown
        {
            Offered = offered,
            CurrentVersion = _offered?.CurrentVersion,
            // Open release notes close once the offer moves to another version.
            NotesOf = _offer.Value.NotesOf is { } version && offered?.Update.Version == version ? version : null,
        });
        var before = _around.Value.Before;
        // For example, a path of "a" followed by null differs from _noticeOf, so Before becomes
        // empty; a repeated "a" keeps the existing list.
        if (_setAside != _noticeOf)
        {
            _noticeOf = _setAside;
            before = _setAside is null ? [] : [SetAsideItem(_setAside)];
        }
        // A mandatory update shows its own alert instead of a notification.
        var after = _around.Value.After;
        var shown = mandatory ? null : offered;
        // Expansion is baked into the built item, so toggling it forces a rebuild even when the
        // offer is the same.
        if (!Equals(shown, _afterOf) || _offerExpanded != _afterExpanded)
        {
            _afterOf = shown;
            _afterExpanded = _offerExpanded;
            after = shown is null ? [] : [ItemOf(shown)];
        }
        if (!ReferenceEquals(before, _around.Value.Before) || !ReferenceEquals(after, _around.Value.After))
            _around.Set(new Around { Before = before, After = after });
    }

    /// <summary>
    /// Error text, label and disabled state come from OfferedUpdateAction helpers, which use their
    /// own localizer.
    /// </summary>
    private NotificationItem ItemOf(OfferedDesktopUpdate offered) => new()
    {
        Key = TheUpdate,
        Kind = NotificationKind.Info,
        Title = Text["WindowNotifications_UpdateAvailable", Product, offered.Update.Version],
        Error = OfferedUpdateAction.FailureOf(offered, Actions),
        Action = new NotificationAction
        {
            Label = OfferedUpdateAction.LabelOf(offered, Actions),
            Disabled = OfferedUpdateAction.IsUnavailable(offered),
            OnClick = EventCallback.Factory.Create(this, ApplyAsync),
        },
        // The link shows only when the offer carries release notes, and opens them.
        Links = offered.Notes is null ? [] : [new NotificationLink
        {
            Label = Text["WindowNotifications_WhatsNew"],
            OnClick = EventCallback.Factory.Create(this, () => OpenNotes(offered.Update.Version)),
        }],
        Expanded = _offerExpanded,
    };

    /// <summary>
    /// The copy action captures the path when the item is built, which is why LayOut rebuilds the
    /// item whenever the path changes.
    /// </summary>
    private NotificationItem SetAsideItem(string path) => new()
    {
        Key = TheSettingsSetAside,
        Kind = NotificationKind.Warning,
        Title = Text["WindowNotifications_SettingsSetAside"],
        Text = Text["WindowNotifications_SettingsSetAsideWhere", path],
        Action = new NotificationAction
        {
            Label = Text["WindowNotifications_CopyPath"],
            OnClick = EventCallback.Factory.Create(this, () => Copying.CopyAsync(path, Text["WindowNotifications_PathCopied"], CancellationToken.None)),
        },
    };

    private Task ApplyAsync() => Dispatcher.SendAsync(new ApplyDesktopUpdate(), CancellationToken.None);
    /// <summary>
    /// NotesOf records which version's notes are open; LayOut clears it once the offer's version
    /// differs, for example when notes for "2.1" are open and the offer moves to "2.2".
    /// </summary>
    private void OpenNotes(string version) => _offer.Update(offer => offer with { NotesOf = version });
    private void CloseNotes() => _offer.Update(offer => offer with { NotesOf = null });

    /// <summary>
    /// Each notification key maps to its dismiss command; any other key does nothing.
    /// </summary>
    private Task Close(string key) => key switch
    {
        TheUpdate => Dispatcher.SendAsync(new DismissDesktopUpdate(), CancellationToken.None),
        TheSettingsSetAside => Dispatcher.SendAsync(new DismissSetAsideSettings(), CancellationToken.None),
        _ => Task.CompletedTask,
    };

    /// <summary>
    /// Only the update notification's expansion is tracked; expansion of other keys is ignored.
    /// </summary>
    private void Expand(NotificationExpansion expansion)
    {
        if (expansion.Key != TheUpdate)
            return;
        _offerExpanded = expansion.Expanded;
        LayOut();
    }

    /// <summary>
    /// The two notification lists; LayOut fills Before with the settings warning and After with the
    /// update notice.
    /// </summary>
    private sealed record Around
    {
        public static readonly Around None = new()
        {
            Before = [],
            After = [],
        };

        public required IReadOnlyList<NotificationItem> Before { get; init; }
        public required IReadOnlyList<NotificationItem> After { get; init; }
    }

    /// <summary>What is on screen for an offered update - a mandatory offer with a
    /// <see cref="CurrentVersion"/> shows as an alert instead of a notification.</summary>
    private sealed record OfferShown
    {
        /// <summary>
        /// No offer, no version and no open notes: the starting value before any watch reports.
        /// </summary>
        public static readonly OfferShown None = new();
        public OfferedDesktopUpdate? Offered { get; init; }
        public string? CurrentVersion { get; init; }
        public string? NotesOf { get; init; }
    }
}
