namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Where this machine stands with the product's licence.</summary>
public enum ProductStanding
{
    /// <summary>No reading yet; the window shows it while it asks, and no handler answers it.</summary>
    Checking,

    /// <summary>The product may open: a plan seat, a valid offline key or a declared non-commercial use.</summary>
    Granted,

    /// <summary>The same as <see cref="Granted"/>, under the name the licence page reads.</summary>
    Active = Granted,

    SignedOut,

    /// <summary>An offline key was removed and its deactivation code is still to be entered.</summary>
    AwaitingDeactivationCode,

    /// <summary>Signed in, with no licence of the product.</summary>
    NoPlan,

    UnverifiedEmail,

    /// <summary>The account's plan is in use on as many machines as it allows.</summary>
    MachineLimitReached,

    /// <summary>The product-access server could not be asked.</summary>
    Unreachable,
}
