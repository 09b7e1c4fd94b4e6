using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Components.Transfer;

/// <summary>
/// The dialog a run of transfers holds while it works, and what it did once it has finished.
///
/// <para>
/// While it is working it shows the count against the total, or the count alone when the run does
/// not know its total. A time left is said only after the counts have been measured for
/// <see cref="MeasuredBeforeSaying"/>, in whole minutes rounded up, and the bar is drawn at most once
/// per <see cref="Interval"/>.
/// </para>
///
/// <para>
/// The finished run is the same dialog: it says how many items were written and where, offers
/// revealing and opening the written file where the system can, and lists the refusals, the first
/// <see cref="Listed"/> of them by line.
/// </para>
/// </summary>
public sealed partial class TransferDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// How many refusals are listed by line; the rest are counted in one more line.
    /// </summary>
    public const int Listed = 10;

    /// <summary>
    /// Guards the count, the pacing start, the timer, and the held and closed flags, which are
    /// shared with Report and the timer callbacks.
    /// </summary>
    private readonly Lock _gate = new();
    private Button? _close;
    private Dialog? _dialog;
    private bool _stopping;
    private bool _focusedTheClose;
    private bool _focusedWhileStopping;
    private long? _pacedSince;
    private int _pacedFrom;
    private int _done;
    private int _doneGiven;
    private int _shown;
    private long? _minutesLeft;
    private ITimer? _gathering;
    private bool _undrawn;
    private bool _gone;
    private bool _skipped;
    private bool _laidOut;
    private string? _titleLaidOut;
    private int? _totalLaidOut;
    private TransferOutcome? _outcomeLaidOut;
    private bool _stopsLaidOut;

    /// <summary>The clock the pacing and the time left are measured by.</summary>
    [Parameter] public TimeProvider Clock { get; set; } = TimeProvider.System;

    private TimeProvider _clock = TimeProvider.System;

    /// <summary>How often a count is let through while it is still running.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(250);

    /// <summary>Counts out this long before any time left is said.</summary>
    private static readonly TimeSpan MeasuredBeforeSaying = TimeSpan.FromSeconds(2);

    /// <summary>What the run is doing: the dialog's title and the bar's label.</summary>
    [Parameter, EditorRequired] public required string Title { get; set; }

    /// <summary>
    /// How many of them are through so far. A changed count is drawn at the same pace as one given to
    /// <see cref="Report"/>.
    /// </summary>
    [Parameter, EditorRequired] public required int Done { get; set; }

    /// <summary>How many will be, when a run knows it in advance. Null is counted, never estimated.</summary>
    [Parameter] public int? Total { get; set; }

    /// <summary>
    /// What the run did, given when it has finished. Null while it is still running.
    /// </summary>
    [Parameter] public TransferOutcome? Outcome { get; set; }

    /// <summary>Asked for when the person stops the run.</summary>
    [Parameter] public EventCallback OnStop { get; set; }

    /// <summary>Asked for when the finished dialog is closed.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private IStringLocalizer<TransferDialog> Text { get; set; } = null!;
    [Inject] private IStringLocalizer<ProgressBar> Bar { get; set; } = null!;
    [Inject] private DesktopFileSaving Saving { get; set; } = null!;
    [Inject] private WindowCopying Copying { get; set; } = null!;

    // A Stop is offered only when someone listens for it.
    private EventCallback Stop => OnStop.HasDelegate ? EventCallback.Factory.Create(this, StopAsync) : default;

    /// <summary>Indeterminate while the total is unknown.</summary>
    private double? Value => Total.HasValue ? _shown : null;

    private string? Progress
    {
        get
        {
            return ProgressKey == "ProgressBar_Stopping"
                ? Bar["ProgressBar_Stopping"]
                : Total is int total
                    ? Left is string left ? Text["TransferDialog_ProgressWithRemaining", _shown, total, left] : Text["TransferDialog_Progress", _shown, total]
                    : Text["TransferDialog_ProgressUncounted", _shown];
        }
    }

    /// <summary>
    /// The resource <see cref="Progress"/> is in: stopping, counted with or without a time left, or uncounted.
    /// </summary>
    private string ProgressKey => _stopping ? "ProgressBar_Stopping"
        : Total is not null && MinutesLeft is not null ? "TransferDialog_ProgressWithRemaining"
        : Total is not null ? "TransferDialog_Progress"
        : "TransferDialog_ProgressUncounted";

    /// <summary>The time left in words: minutes, or hours and minutes from an hour on.</summary>
    private string? Left => LeftKey switch
    {
        "TransferDialog_RemainingMinutes" when MinutesLeft is long minutes => Text["TransferDialog_RemainingMinutes", minutes],
        "TransferDialog_RemainingHours" when MinutesLeft is long minutes => Text["TransferDialog_RemainingHours", minutes / 60, minutes % 60],
        { } key when LeftKey is { } => Text[key],
        _ => null,
    };

    /// <summary>The resource the time left is said in, or null when none is said.</summary>
    private string? LeftKey => MinutesLeft switch
    {
        long minutes when minutes >= 60 => "TransferDialog_RemainingHours",
        0 => "TransferDialog_RemainingUnderAMinute",
        not null => "TransferDialog_RemainingMinutes",
        null => null,
    };

    /// <summary>What it measured, in the minutes it says them in, or null when it is not saying anything.</summary>
    private long? MinutesLeft => _minutesLeft;

    /// <summary>
    /// Reads the count once, at the top of the build, and works out the time left from the paced
    /// counts: nothing before <see cref="MeasuredBeforeSaying"/> has passed, under a minute as zero,
    /// and whole minutes rounded up after that.
    /// </summary>
    private void TakeTheCount()
    {
        long? since;
        int from;
        using (_gate.EnterScope())
        {
            // The count may be written by Report or a timer on another thread, so it is copied
            // under the gate once, and the whole build uses this copy.
            _shown = _done;
            since = _pacedSince;
            from = _pacedFrom;
        }

        _minutesLeft = null;
        // A time left is worked out only while the total is known, at least one item is through,
        // the count is still short of the total, and a start has been marked; otherwise none is
        // said.
        if (Total is int total && _shown > 0 && _shown < total && since is long start)
            {
                var elapsed = _clock.GetElapsedTime(start);
                var counted = _shown - from;
                if (elapsed >= MeasuredBeforeSaying && counted > 0)
                {
                    // The rate is taken from the items counted since the start was marked, not
                    // from zero. With a total of 1000, 100 shown, 1 at the start and 10 s gone,
                    // that is 900 × 10 / 99 ≈ 90.9 s, said as 2 minutes.
                    var seconds = (total - _shown) * elapsed.TotalSeconds / counted;
                    // Any estimate under 60 seconds becomes 0, which is said as under a minute.
                    _minutesLeft = seconds < 60 ? 0 : (long)Math.Ceiling(seconds / 60);
                }
            }
    }

    private string Summary => Text[SummaryKey, _shown, Outcome?.Path ?? string.Empty];

    private string SummaryKey => Outcome?.Path switch
    {
        null => _shown == 1 ? "TransferDialog_WrittenOne" : "TransferDialog_Written",
        _ => _shown == 1 ? "TransferDialog_WrittenOneTo" : "TransferDialog_WrittenTo",
    };

    /// <summary>
    /// Success only when the run was not stopped and at least one item was written.
    /// </summary>
    private BannerKind SummaryKind => Outcome is { Stopped: false } && _shown > 0 ? BannerKind.Success : BannerKind.Info;

    // Said under the summary when the run was stopped.
    private string? StoppedDetail => Outcome is { Stopped: true } ? Text["TransferDialog_Stopped"] : null;

    /// <summary>
    /// Used only once an outcome is given.
    /// </summary>
    private string Refused => Text[RefusedKey, Outcome!.Refusals.Count];

    private string RefusedKey => Outcome!.Refusals.Count == 1 ? "TransferDialog_RefusedOne" : "TransferDialog_Refused";

    /// <summary>
    /// Records a count from outside the parameters and draws it, at most once per <see cref="Interval"/>.
    /// </summary>
    public void Report(int done)
    {
        if (Counted(done))
            _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        using (_gate.EnterScope())
        {
            // Once this is set, no new timer is armed, whether by a count or by the end of an
            // interval.
            _gone = true;
            _gathering?.Dispose();
            _gathering = null;
        }
    }

    protected override void OnParametersSet()
    {
        // Copied so the timer callbacks and the build all use the clock of the latest parameter
        // set.
        _clock = Clock;

        // Nothing but the count changed since the last layout: a count the interval holds back
        // skips this render.
        var laidOutAlready = _laidOut
            && Outcome is null
            && Title == _titleLaidOut
            && Total == _totalLaidOut
            && ReferenceEquals(Outcome, _outcomeLaidOut)
            && OnStop.HasDelegate == _stopsLaidOut;

        // These are overwritten only after the comparison above, which needs the previous layout's
        // values.
        _titleLaidOut = Title;
        _totalLaidOut = Total;
        _outcomeLaidOut = Outcome;
        _stopsLaidOut = OnStop.HasDelegate;

        var heldCount = false;
        if (!_laidOut)
        {
            _laidOut = true;
            _doneGiven = Done;
            using (_gate.EnterScope())
            {
                _done = Done;
                Paced(Done);
            }
        }
        else if (Done != _doneGiven)
        {
            _doneGiven = Done;
            // True when this count is drawn now; false when the interval holds it back.
            heldCount = Counted(Done);
        }

        // A parameter set with an unchanged count is skipped too. A finished run is always drawn.
        _skipped = laidOutAlready && !heldCount;

        if (Outcome is not null)
        {
            _stopping = false;
            using (_gate.EnterScope())
            {
                // The finished dialog is drawn from the parameters, so any pending interval is
                // dropped and its held count discarded.
                _gathering?.Dispose();
                _gathering = null;
                _undrawn = false;
            }
        }
        else
        {
            // Cleared while running so a later outcome moves the focus to Close again.
            _focusedTheClose = false;
        }

        if (!_stopping)
            _focusedWhileStopping = false;
    }

    protected override bool ShouldRender()
    {
        // Set by the parameter set, spent by one render.
        var skipped = _skipped;
        _skipped = false;
        return !skipped;
    }

    /// <summary>A count through: records it, and brings the frame at most once per <see cref="Interval"/>.</summary>
    private bool Counted(int done)
    {
        using (_gate.EnterScope())
        {
            _done = done;
            Paced(done);
            // A count still lands on a closed dialog, but no timer is armed for it.
            if (_gone)
                return false;
            // A timer is already armed, so this interval has drawn once; the count waits for the
            // timer to end the interval.
            if (_gathering is not null)
            {
                _undrawn = true;
                return false;
            }

            // A one-shot timer: an infinite period means it fires once, after Interval.
            _gathering = _clock.CreateTimer(_ => EndTheInterval(), null, Interval, Timeout.InfiniteTimeSpan);
            return true;
        }
    }

    /// <summary>
    /// Called under the gate: marks when the first item was counted, and at which count, for the time left.
    /// </summary>
    private void Paced(int done)
    {
        // Only the first count above zero marks the start, and only once, so a run that opens at
        // zero does not count its idle time against the rate.
        if (_pacedSince is not null || done <= 0)
            return;

        _pacedSince = _clock.GetTimestamp();
        _pacedFrom = done;
    }

    /// <summary>
    /// The end of an interval: draws a count held back during it, and starts another interval for it.
    /// </summary>
    private void EndTheInterval()
    {
        using (_gate.EnterScope())
        {
            // With nothing held back, the timer is dropped, so the next count draws at once.
            _gathering?.Dispose();
            _gathering = null;
            if (_gone || !_undrawn)
                return;

            _undrawn = false;
            // A held count is drawn now and starts a new interval, so no two draws come closer
            // than Interval.
            _gathering = _clock.CreateTimer(_ => EndTheInterval(), null, Interval, Timeout.InfiniteTimeSpan);
        }

        // The timer fires off the render context, so the draw goes through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        _skipped = false;

        // Drawn again once the saving has named its ways to a file.
        if (firstRender && !Saving.Named.IsCompleted)
            _ = DrawOnceNamedAsync();
        // The focus moves to Close once per outcome, not on every render.
        if (_close is not null && Outcome is not null && !_focusedTheClose)
        {
            _focusedTheClose = true;
            await _close.FocusAsync();
        }
        else if (_stopping && Outcome is null && !_focusedWhileStopping)
        {
            // While it stops, the dialog holds the focus.
            _focusedWhileStopping = true;
            if (_dialog is not null)
                await _dialog.FocusAsync();
        }
    }

    private async Task DrawOnceNamedAsync()
    {
        await Saving.Named;
        if (!_gone)
            StateHasChanged();
    }

    private async Task FocusTheCloseAsync()
    {
        if (_close is not null && Outcome is not null)
            await _close.FocusAsync();
    }

    private async Task StopAsync()
    {
        // A second stop while stopping does not call OnStop again.
        if (_stopping)
            return;
        _stopping = true;
        await OnStop.InvokeAsync();
    }

    private Task RevealAsync() => Saving.RevealAsync(Outcome!.Path!, CancellationToken.None);

    private Task OpenAsync() => Saving.OpenAsync(Outcome!.Path!, CancellationToken.None);

    private Task CopyRefusalsAsync() => Copying.CopyAsync(Outcome!.RefusalsText!, Text["TransferDialog_RefusalsCopied"], CancellationToken.None);

    private Task CloseAsync() => OnClose.InvokeAsync();

    /// <summary>
    /// Closes a finished run, stops a running one when someone listens for Stop, and otherwise does
    /// nothing.
    /// </summary>
    private Task CancelAsync() => Outcome is not null ? CloseAsync() : OnStop.HasDelegate ? StopAsync() : Task.CompletedTask;
}
