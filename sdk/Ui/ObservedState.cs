namespace Jalronor.Sdk.Ui;

/// <summary>
/// A value that an <see cref="ObservedRegion{T}"/> draws; setting a different value redraws that
/// region alone.
/// </summary>
public sealed class ObservedState<T>
{
    private readonly IEqualityComparer<T> _comparer;

    public ObservedState() : this(default!)
    {
    }

    /// <param name="value">The first value.</param>
    /// <param name="comparer">Tells a new value from the one held; the default comparer when null.</param>
    public ObservedState(T value, IEqualityComparer<T>? comparer = null)
    {
        Value = value;
        _comparer = comparer ?? EqualityComparer<T>.Default;
    }

    /// <summary>Raised after the value has changed.</summary>
    public event Action<T>? Changed;

    public T Value { get; private set; }

    /// <summary>Holds <paramref name="value"/>; notifies only when it differs from the one held.</summary>
    public void Set(T value)
    {
        if (_comparer.Equals(Value, value))
        {
            return;
        }

        Value = value;
        Changed?.Invoke(value);
    }

    /// <summary>Holds what <paramref name="change"/> makes of the value held.</summary>
    public void Update(Func<T, T> change) => Set(change(Value));
}
