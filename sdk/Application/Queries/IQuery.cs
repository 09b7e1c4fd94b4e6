namespace Jalronor.Sdk.Application.Queries;

/// <summary>A message that reads a <typeparamref name="TResult"/> and changes nothing.</summary>
public interface IQuery<TResult>;

/// <summary>
/// A message that reads a stream of <typeparamref name="TItem"/>: the stream stays open until the
/// reader cancels it.
/// </summary>
public interface IStreamQuery<TItem>;
