/*
 * Declares the four ways a message reaches its handler: commands with or without a result,
 * queries, and stream queries.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Application.Dispatching;

/// <summary>Hands each message to the one handler registered for it.</summary>
public interface IDispatcher
{
    /// <summary>
    /// A command that answers a result may also be sent here, with its result unread.
    /// </summary>
    Task SendAsync(ICommand command, CancellationToken cancellationToken = default);

    Task<TResult> SendAsync<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default);

    Task<TResult> QueryAsync<TResult>(IQuery<TResult> query, CancellationToken cancellationToken = default);

    IAsyncEnumerable<TItem> Stream<TItem>(IStreamQuery<TItem> query, CancellationToken cancellationToken = default);
}
