namespace Jalronor.Sdk.Identity.Contracts;

/// <summary>What a person gives to sign in: the e-mail trimmed, the password exactly as typed.</summary>
public sealed record SignInRequest
{
    public required string Email { get; init; }

    public required string Password { get; init; }
}
