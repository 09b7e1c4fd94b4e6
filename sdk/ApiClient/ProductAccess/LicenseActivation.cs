namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The outcome of activating an offline key: a refusal, or the reading it leads to.</summary>
public sealed record LicenseActivation(OfflineActivationRefusal? Refusal, ProductAccessReading Reading);

/// <summary>Why an offline key was not taken.</summary>
public enum OfflineActivationRefusal
{
    /// <summary>The key is for another product.</summary>
    OtherProduct,

    /// <summary>The key's licence does not cover offline use of this product.</summary>
    NoFeature,

    /// <summary>The key was made for another machine.</summary>
    OtherMachine,

    /// <summary>The key answers another machine code of this machine.</summary>
    OtherCode,

    /// <summary>The key is not an offline key.</summary>
    NotOffline,

    Expired,

    /// <summary>The machine's clock is behind a time it has already seen.</summary>
    ClockBehind,

    /// <summary>The licence file could not be read.</summary>
    Unreadable,

    /// <summary>The text is no key.</summary>
    NotAKey,
}

/// <summary>The outcome of removing the offline key: the reading with its deactivation code.</summary>
public sealed record LicenseDeactivation(ProductAccessReading Reading);
