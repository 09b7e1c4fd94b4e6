/*
 * Redraws only this component when an ObservedState raises Changed, optionally gathering changes
 * that come within Delay into one redraw, and optionally polls Refresh on a PeriodicTimer to feed
 * fresh values back through the same state. OnParametersSet moves the subscription when a
 * different state object arrives and starts a new poll loop when the interval changes. Dispose
 * cancels the shared token, which ends a pending delayed redraw and the poll loop, and
 * unsubscribes from the state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Ui;

/// <summary>
/// Draws an <see cref="ObservedState{T}"/>: only this region is drawn again when the state changes.
/// </summary>
public sealed class ObservedRegion<T> : ComponentBase, IDisposable
{
    private readonly CancellationTokenSource _gone = new();
    private ObservedState<T>? _observed;
    /// <summary>
    /// True while a delayed redraw is scheduled, so further changes in that window join it rather
    /// than schedule another.
    /// </summary>
    private bool _waiting;
    /// <summary>
    /// The interval the current poll loop was started with; an older loop sees it differ at its
    /// next check and ends.
    /// </summary>
    private TimeSpan? _refreshing;

    /// <summary>The state drawn.</summary>
    [Parameter, EditorRequired]
    public required ObservedState<T> State { get; set; }

    /// <summary>How long a change waits before it is drawn, so changes close together draw once.</summary>
    [Parameter]
    public TimeSpan Delay { get; set; }

    [Parameter, EditorRequired]
    public required RenderFragment<T> ChildContent { get; set; }

    /// <summary>Reads the value again, every <see cref="RefreshEvery"/>.</summary>
    [Parameter]
    public Func<CancellationToken, Task<T>>? Refresh { get; set; }

    [Parameter]
    public TimeSpan? RefreshEvery { get; set; }

    /// <inheritdoc/>
    public void Dispose()
    {
        _gone.Cancel();
        if (_observed is not null)
        {
            _observed.Changed -= Redraw;
        }
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // A reference check, so only a new state object moves the handler; dropping the old one
        // stops it redrawing a region that no longer shows it.
        if (!ReferenceEquals(_observed, State))
        {
            if (_observed is not null)
            {
                _observed.Changed -= Redraw;
            }

            _observed = State;
            _observed.Changed += Redraw;
        }

        // For example, RefreshEvery going from 5s to 10s starts a 10s loop, and the 5s loop stops
        // before its next wait.
        if (Refresh is not null && RefreshEvery is { } every && _refreshing != every)
        {
            _refreshing = every;
            _ = RefreshAsync(every);
        }
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
        => builder.AddContent(0, ChildContent(State.Value));

    private void Redraw(T value)
    {
        if (Delay <= TimeSpan.Zero)
        {
            // Changed may be raised off the renderer's context, so the redraw is sent through
            // InvokeAsync.
            _ = InvokeAsync(StateHasChanged);
        }
        else if (!_waiting)
        {
            _waiting = true;
            _ = RedrawLaterAsync();
        }
    }

    private async Task RedrawLaterAsync()
    {
        try
        {
            await Task.Delay(Delay, _gone.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // Cleared before the redraw, so a change raised from here on schedules a new wait.
        _waiting = false;
        await InvokeAsync(StateHasChanged);
    }

    private async Task RefreshAsync(TimeSpan every)
    {
        using var timer = new PeriodicTimer(every);
        try
        {
            while (_refreshing == every && Refresh is { } refresh && await timer.WaitForNextTickAsync(_gone.Token))
            {
                T value = await refresh(_gone.Token);
                // The value goes through the state, so an equal value redraws nothing and every
                // region observing it sees the new one.
                await InvokeAsync(() => State.Set(value));
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
