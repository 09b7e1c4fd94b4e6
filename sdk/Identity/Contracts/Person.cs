namespace Jalronor.Sdk.Identity.Contracts;

/// <summary>The person an account reading names: the one signed in.</summary>
public sealed record Person(string Email);
