/*
 * Builds the closed handler interface type from each message's runtime type and its result type,
 * resolves that handler from the injected service provider, and calls its HandleAsync by
 * reflection. The four public methods differ only in which handler interface they build. All of
 * them go through Invoke, which throws HandlerNotFoundException when no handler is registered and
 * rethrows a handler's own exception unwrapped.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Application.Dispatching;

/// <summary>
/// Resolves each message's handler from the current scope's services.
/// </summary>
public sealed class Dispatcher(IServiceProvider services) : IDispatcher
{
    public Task SendAsync(ICommand command, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(command);
        // The runtime type is used, not the static ICommand, because handlers are registered under
        // the concrete command type.
        Type type = command.GetType();
        // A command that answers a result may still be sent without reading it.
        Type? answered = type.GetInterfaces()
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICommand<>));
        if (answered is not null)
        {
            // For example, SignOutOfProduct implements ICommand<ProductAccessReading>, so the
            // handler looked up is ICommandHandler<SignOutOfProduct, ProductAccessReading>; its
            // Task<ProductAccessReading> is returned as a plain Task.
            Type handler = typeof(ICommandHandler<,>).MakeGenericType(type, answered.GetGenericArguments()[0]);
            return (Task)Invoke(handler, command, cancellationToken);
        }

        return (Task)Invoke(typeof(ICommandHandler<>).MakeGenericType(type), command, cancellationToken);
    }

    public Task<TResult> SendAsync<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(command);
        // TResult comes from the static argument, while the command type comes from the runtime
        // object.
        Type handler = typeof(ICommandHandler<,>).MakeGenericType(command.GetType(), typeof(TResult));
        return (Task<TResult>)Invoke(handler, command, cancellationToken);
    }

    public Task<TResult> QueryAsync<TResult>(IQuery<TResult> query, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        Type handler = typeof(IQueryHandler<,>).MakeGenericType(query.GetType(), typeof(TResult));
        return (Task<TResult>)Invoke(handler, query, cancellationToken);
    }

    public IAsyncEnumerable<TItem> Stream<TItem>(IStreamQuery<TItem> query, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        Type handler = typeof(IStreamQueryHandler<,>).MakeGenericType(query.GetType(), typeof(TItem));
        return (IAsyncEnumerable<TItem>)Invoke(handler, query, cancellationToken);
    }

    private object Invoke(Type handlerType, object message, CancellationToken cancellationToken)
    {
        object handler = services.GetService(handlerType)
            ?? throw new HandlerNotFoundException(message.GetType());
        try
        {
            // The method is looked up on the interface type, so the handler's implementation of
            // that interface is the one called.
            return handlerType.GetMethod("HandleAsync")!.Invoke(handler, [message, cancellationToken])!;
        }
        catch (System.Reflection.TargetInvocationException e) when (e.InnerException is not null)
        {
            // This rethrows the handler's exception with its original stack trace. Only exceptions
            // thrown before HandleAsync returns arrive wrapped here; faults inside the returned
            // task reach the caller unwrapped. The throw after it is never reached.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);
            throw;
        }
    }
}
