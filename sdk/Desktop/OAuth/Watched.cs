/*
 * Holds one value per string key and streams it to watchers: Watch yields the current value, then
 * every value later Set under that key, until cancelled. One lock covers both the values and the
 * watcher lists. Because of that, a new watcher's first value and the later changes come in order
 * and none is missed in between. The absent value given to the constructor is what a key without a
 * value reads as, and setting it removes the key.
 */
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace Jalronor.Sdk.Desktop.OAuth;

/// <summary>Values kept by key, each with the watchers told of every change.</summary>
public sealed class Watched<TValue>
{
    private readonly Lock _gate = new();
    private readonly Dictionary<string, TValue> _values = [];
    private readonly Dictionary<string, List<ChannelWriter<TValue>>> _watchers = [];
    private readonly TValue _absent;

    public Watched(TValue absent) => _absent = absent;

    public TValue this[string key]
    {
        get
        {
            lock (_gate)
                return _values.TryGetValue(key, out TValue? value) ? value : _absent;
        }
    }

    /// <summary>Keeps <paramref name="value"/> under <paramref name="key"/> and tells its watchers.</summary>
    public void Set(string key, TValue value)
    {
        lock (_gate)
        {
            // Only values other than the absent one are stored, so keys reset to absent do not
            // pile up, yet watchers still hear the absent value.
            if (EqualityComparer<TValue>.Default.Equals(value, _absent))
                _values.Remove(key);
            else
                _values[key] = value;
            foreach (ChannelWriter<TValue> watcher in _watchers.GetValueOrDefault(key) ?? [])
                watcher.TryWrite(value);
        }
    }

    /// <summary>The value at once, then each change, until cancelled.</summary>
    public async IAsyncEnumerable<TValue> Watch(string key, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        Channel<TValue> changes = Channel.CreateUnbounded<TValue>();
        lock (_gate)
        {
            if (!_watchers.TryGetValue(key, out List<ChannelWriter<TValue>>? watchers))
                _watchers[key] = watchers = [];
            watchers.Add(changes.Writer);
            // The current value is written under the same lock as the registration, so a Set
            // running concurrently lands either before it or after it.
            changes.Writer.TryWrite(_values.TryGetValue(key, out TValue? value) ? value : _absent);
        }

        try
        {
            while (true)
            {
                TValue next;
                try
                {
                    next = await changes.Reader.ReadAsync(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation ends the stream quietly instead of throwing to the consumer.
                    yield break;
                }

                yield return next;
            }
        }
        finally
        {
            lock (_gate)
                _watchers[key].Remove(changes.Writer);
        }
    }
}
