using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Ui.Components.Feedback;

/// <summary>
/// The notifications shown in a <see cref="NotificationArea"/>: a repeated key replaces the
/// notification before, and a success goes away by itself after <see cref="SuccessLifetime"/>.
/// </summary>
public class NotificationCentre
{
    private readonly TimeProvider _time;
    private readonly ILogger? _log;
    private readonly object _lock = new();
    private List<Shown> _shown = [];
    private long _next;

    public NotificationCentre(TimeProvider time, ILogger? log)
    {
        ArgumentNullException.ThrowIfNull(time);
        _time = time;
        _log = log;
    }

    /// <summary>How long a success notification shows.</summary>
    public static TimeSpan SuccessLifetime { get; } = TimeSpan.FromSeconds(6);

    /// <summary>Raised after the notifications shown have changed; may be raised off the renderer.</summary>
    public event Action? Changed;

    /// <summary>The notifications shown, oldest first.</summary>
    public IReadOnlyList<Shown> Items
    {
        get
        {
            lock (_lock)
            {
                return _shown;
            }
        }
    }

    /// <summary>Shows <paramref name="item"/>, in place of one with the same key.</summary>
    public void Show(NotificationItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        Shown shown;
        lock (_lock)
        {
            shown = new Shown(++_next, item);
            _shown = [.. _shown.Where(other => item.Key.Length == 0 || other.Item.Key != item.Key), shown];
        }

        _log?.LogDebug("Notification {Kind}: {Title}", item.Kind, item.Title);
        if (item.Kind == NotificationKind.Success)
        {
            ITimer? timer = null;
            timer = _time.CreateTimer(_ => { Close(shown.Id); timer?.Dispose(); }, null, SuccessLifetime, Timeout.InfiniteTimeSpan);
        }

        Changed?.Invoke();
    }

    /// <summary>Takes away the notification numbered <paramref name="id"/>.</summary>
    public void Close(long id) => Change(id, null);

    /// <summary>Opens or closes the detail of the notification numbered <paramref name="id"/>.</summary>
    public void Expand(long id, bool expanded) => Change(id, shown => shown with { Item = shown.Item with { Expanded = expanded } });

    private void Change(long id, Func<Shown, Shown>? change)
    {
        lock (_lock)
        {
            if (!_shown.Any(shown => shown.Id == id))
            {
                return;
            }

            _shown = change is null
                ? [.. _shown.Where(shown => shown.Id != id)]
                : [.. _shown.Select(shown => shown.Id == id ? change(shown) : shown)];
        }

        Changed?.Invoke();
    }

    /// <summary>A notification as shown, numbered in the order shown.</summary>
    public sealed record Shown(long Id, NotificationItem Item);
}
