namespace Jalronor.Sdk.Application.Dispatching;

/// <summary>No handler is registered for a message that was sent.</summary>
public sealed class HandlerNotFoundException(Type message)
    : Exception($"No handler is registered for {message.FullName}.")
{
    public Type MessageType { get; } = message;
}
