#nullable disable warnings
namespace Jalronor.Sdk.Desktop.Ui.Components.Shell;

/// <summary>
/// One scope's work items held open in its editor: the list, which of these is current, raising
/// <see cref="Changed"/>, and a refusal held for whoever asks about it.
/// </summary>
/// <typeparam name="TScope">The scope's work item, told apart by its <see cref="IOpenScope.Key"/>.</typeparam>
/// <typeparam name="TRefusal">What <see cref="Refuse"/> holds until <see cref="TakeRefusal"/> takes it.</typeparam>
public sealed class OpenScopes<TScope, TRefusal> where TScope : class, IOpenScope where TRefusal : class
{
    readonly List<TScope> _open = [];
    TRefusal _refusal;

    /// <summary>
    /// Raised after the open set or its current item changes.
    /// </summary>
    public event Action? Changed;

    public IReadOnlyList<TScope> All => _open;

    /// <summary>
    /// The one whose editor is on screen, or nothing when none is open.
    /// </summary>
    public TScope Current { get; private set; }

    public TScope Of(string key)
    {
        foreach (TScope open in _open)
        {
            // Ordinal comparison: matching is exact and culture-independent.
            if (string.Equals(open.Key, key, StringComparison.Ordinal))
                return open;
        }
        return null!;
    }

    /// <summary>
    /// Opens what <paramref name="scope"/> is when it isn't already, and comes to the one it is when it is.
    /// </summary>
    public void Open(TScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        // An item already open under the same key is never added twice; the existing instance
        // stays and the new one is dropped.
        if (Of(scope.Key) is { } existing)
        {
            MakeCurrent(existing);
            return;
        }
        _open.Add(scope);
        Current = scope;
        Changed?.Invoke();
    }

    /// <summary>
    /// Replaces <paramref name="key"/>'s open entry with <paramref name="scope"/> in its place and makes it current,
    /// and is a plain <see cref="Open"/> where <paramref name="scope"/> is already open under another key or none
    /// is open at <paramref name="key"/>.
    /// </summary>
    public void Replace(string key, TScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        // When the new scope's key is already open as another entry, replacing would leave two
        // entries with one key, so it only switches to it.
        if ((scope.Key != key && Of(scope.Key) is not null) || Of(key) is not { } existing)
        {
            Open(scope);
            return;
        }
        // The replacement keeps the old entry's position in the strip.
        _open[_open.IndexOf(existing)] = scope;
        Current = scope;
        Changed?.Invoke();
    }

    /// <summary>Comes to the <paramref name="key"/> scope's work item when it is open.</summary>
    public bool Select(string key)
    {
        if (Of(key) is not { } open)
            return false;
        MakeCurrent(open);
        return true;
    }

    /// <summary>
    /// Comes to the <paramref name="step"/>th item over (negative counts back) in the strip, wrapping around past
    /// either end.
    /// </summary>
    public void Step(int step)
    {
        // With no current item the strip is empty or unselected, so there is nothing to step from
        // and the modulo below never divides by zero.
        if (Current is not { } current)
            return;
        int count = _open.Count;
        // The double modulo keeps negative steps in range: with 4 open at index 0, a step of -1
        // gives ((0 - 1) % 4 + 4) % 4 = 3.
        MakeCurrent(_open[((_open.IndexOf(current) + step) % count + count) % count]);
    }

    /// <summary>
    /// Stops <paramref name="key"/>'s work item being open and returns it, or nothing where none is open. Closing the
    /// current one comes to the nearest item that stays open: the next item over, or, at the end, the one before.
    /// </summary>
    public TScope Remove(string key)
    {
        if (Of(key) is not { } open)
            return null!;
        return RemoveEach([open]).Single();
    }

    /// <summary>
    /// Stops every work item except <paramref name="key"/>'s being open, <paramref name="key"/>'s coming to current,
    /// and returns those it removed.
    /// </summary>
    public IReadOnlyList<TScope> RemoveOthers(string key)
    {
        if (Of(key) is not { } kept)
            return Array.Empty<TScope>();
        // Set before removing so RemoveEach finds the current item outside the removed list and
        // keeps it; no Changed is raised here, RemoveEach raises it once.
        Current = kept;
        List<TScope> others = new(_open.Count);
        foreach (TScope item in _open)
        {
            if (!ReferenceEquals(item, kept))
                others.Add(item);
        }
        return RemoveEach(others);
    }

    /// <summary>
    /// Stops every work item after <paramref name="key"/>'s in the strip being open, <paramref name="key"/>'s coming
    /// to current where the current item is among them.
    /// </summary>
    public IReadOnlyList<TScope> RemoveToTheRight(string key)
    {
        if (Of(key) is not { } anchor)
            return Array.Empty<TScope>();
        // When the anchor is last, the range is empty and RemoveEach returns without raising
        // Changed.
        List<TScope> right = _open.GetRange(_open.IndexOf(anchor) + 1, _open.Count - _open.IndexOf(anchor) - 1);
        if (Current is { } current && right.Contains(current))
            Current = anchor;
        return RemoveEach(right);
    }

    /// <summary>
    /// Stops every work item in the strip being open.
    /// </summary>
    public IReadOnlyList<TScope> RemoveAll()
    {
        return RemoveEach(_open.ToList());
    }

    /// <summary>
    /// Holds <paramref name="refusal"/> for <see cref="TakeRefusal"/>.
    /// </summary>
    public void Refuse(TRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);
        _refusal = refusal;
    }

    /// <summary>
    /// The refusal <see cref="Refuse"/> holds, cleared as it's taken, or nothing.
    /// </summary>
    public TRefusal TakeRefusal()
    {
        TRefusal refusal = _refusal;
        // Taking clears it, so a refusal is seen by only one caller.
        _refusal = default!;
        return refusal;
    }

    void MakeCurrent(TScope open)
    {
        // Selecting the current item again raises no Changed.
        if (ReferenceEquals(Current, open))
            return;
        Current = open;
        Changed?.Invoke();
    }

    List<TScope> RemoveEach(List<TScope> removed)
    {
        // Nothing removed means no change and no event.
        if (removed.Count == 0)
            return removed;
        // A new current is chosen before the list shrinks, since the search needs the old
        // positions; if every item goes, Current ends as null.
        if (Current is { } current && removed.Contains(current))
        {
            int index = _open.IndexOf(current);
            Current = null!;
            // The nearest item that stays open (the first after the current one, then the first before it),
            // skipping over any of the removed ones.
            for (int n = index + 1; n < _open.Count && Current is null; n++)
                Current = removed.Contains(_open[n]) ? null! : _open[n];
            for (int n = index - 1; n >= 0 && Current is null; n--)
                Current = removed.Contains(_open[n]) ? null! : _open[n];
        }

        // A set makes the removal check constant time per item.
        HashSet<TScope> gone = new(removed);
        _open.RemoveAll(gone.Contains);
        Changed?.Invoke();
        // Returns the same list it was given, so callers get the removed items in strip order.
        return removed;
    }
}
