using System.Text.RegularExpressions;

namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>How a connection signs in with Kerberos.</summary>
public sealed partial record KerberosSettings
{
    public string? Principal { get; init; }
    public string ServiceName { get; init; } = string.Empty;
    public string? Keytab { get; init; }
    public string? ServiceRealm { get; init; }
    public bool CanonicalizeHostName { get; init; }

    /// <summary>The fields these settings would be refused for; under the system's login the principal is the ticket's own.</summary>
    public IReadOnlyList<KerberosRefusal> RefusalsWith(bool systemLogin)
    {
        if (systemLogin)
            return [];
        if (!string.IsNullOrWhiteSpace(Principal))
            return PrincipalForm().IsMatch(Principal.Trim()) ? [] : [new(KerberosField.Principal, KerberosRefusalReason.PrincipalInvalid)];
        return [new(KerberosField.Principal, string.IsNullOrWhiteSpace(Keytab)
            ? KerberosRefusalReason.PrincipalRequired
            : KerberosRefusalReason.PrincipalRequiredForKeytab)];
    }

    [GeneratedRegex(@"^[^/@\s]+(/[^/@\s]+)?@[^@\s]+$")]
    private static partial Regex PrincipalForm();
}

/// <summary>Which of the optional Kerberos fields a connection kind offers.</summary>
[Flags]
public enum KerberosVariants
{
    None = 0,
    Keytab = 1,
    ServiceRealm = 2,
    CanonicalizeHostName = 4,
}

public enum KerberosField
{
    Principal,
    ServiceName,
    Keytab,
    ServiceRealm,
    CanonicalizeHostName,
}

public sealed record KerberosRefusal(KerberosField Field, KerberosRefusalReason Reason);

public enum KerberosRefusalReason
{
    PrincipalInvalid,
    PrincipalRequired,
    PrincipalRequiredForKeytab,
}
