namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>A user name and whether a password is kept for it; the password is kept apart.</summary>
public sealed record UserPasswordSettings
{
    /// <summary>The longest user name accepted.</summary>
    public const int MaximumUserLength = 255;

    public string User { get; init; } = string.Empty;
    public bool HasPassword { get; init; }

    /// <summary>The fields these settings would be refused for, where the connection needs a password or not.</summary>
    public IReadOnlyList<UserPasswordRefusal> RefusalsWith(bool passwordNeeded)
    {
        List<UserPasswordRefusal> refused = [];
        if (string.IsNullOrWhiteSpace(User))
            refused.Add(new(UserPasswordField.User, UserPasswordRefusalReason.UserRequired));
        else if (User.Length > MaximumUserLength)
            refused.Add(new(UserPasswordField.User, UserPasswordRefusalReason.UserTooLong));
        if (passwordNeeded && !HasPassword)
            refused.Add(new(UserPasswordField.Password, UserPasswordRefusalReason.PasswordRequired));
        return refused;
    }
}

public enum UserPasswordField
{
    User,
    Password,
}

public sealed record UserPasswordRefusal(UserPasswordField Field, UserPasswordRefusalReason Reason);

public enum UserPasswordRefusalReason
{
    UserRequired,
    UserTooLong,
    PasswordRequired,
}
