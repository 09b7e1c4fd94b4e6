using Jalronor.Sdk.Identity.Contracts;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>
/// What the product-access server, or the licence kept on this machine, says about this machine.
/// Every answer is a new reading.
/// </summary>
public sealed record ProductAccessReading
{
    public required ProductStanding Standing { get; init; }

    /// <summary>The address where an offline key is made and a deactivation code entered.</summary>
    public required Uri OfflineActivationPage { get; init; }

    /// <summary>The code a removed offline key leaves behind, until it is entered or forgotten.</summary>
    public string? PendingDeactivationCode { get; init; }

    /// <summary>Whether the person signed in administers the account's billing.</summary>
    public bool AdministersBilling { get; init; }

    /// <summary>Whether the last session ended without the person signing out.</summary>
    public bool SessionEnded { get; init; }

    /// <summary>The person signed in; null when no account is.</summary>
    public Person? Person { get; init; }

    /// <summary>Whether an offline key is in force on this machine.</summary>
    public bool OfflineKey { get; init; }

    /// <summary>Whether non-commercial use has been declared.</summary>
    public bool IsNonCommercial { get; init; }

    /// <summary>The product's key, which prefixes its plan ids.</summary>
    public string? Product { get; init; }

    /// <summary>The name of the account holder, or of the offline key's licensee.</summary>
    public string? Name { get; init; }

    /// <summary>The plan held, such as <c>pack.individuals</c> or <c>{product}.commercial_organizations</c>.</summary>
    public string? PlanId { get; init; }

    /// <summary>When the licence lapses, where it does.</summary>
    public DateTimeOffset? LicenseExpiresOn { get; init; }
}
