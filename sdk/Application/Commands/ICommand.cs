namespace Jalronor.Sdk.Application.Commands;

/// <summary>A message that asks for a change and answers nothing.</summary>
public interface ICommand;

/// <summary>A message that asks for a change and answers a <typeparamref name="TResult"/>.</summary>
public interface ICommand<TResult> : ICommand;
