using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Identity.Contracts;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Reads where this machine stands, from the kept licence where it can, else from the server.</summary>
public sealed record GetProductStanding : IQuery<ProductAccessReading>;

/// <summary>Signs in with the identity service, then checks the product's access for this machine.</summary>
public sealed record SignInToProduct(SignInRequest Request) : ICommand<ProductAccessAnswer>;

/// <summary>Asks the server again, past the kept licence.</summary>
public sealed record CheckProductAccessAgain : ICommand<ProductAccessReading>;

/// <summary>Asks the identity service to send the verification e-mail again; no refusal means it was sent.</summary>
public sealed record ResendProductVerification : ICommand<ProductAccessAnswer>;

/// <summary>Records the person's declaration that the product is used non-commercially.</summary>
public sealed record DeclareNonCommercialUse : ICommand<ProductAccessReading>;

/// <summary>Drops the declaration of non-commercial use.</summary>
public sealed record WithdrawNonCommercialUse : ICommand<ProductAccessReading>;

/// <summary>Ends the account session; an offline key stays.</summary>
public sealed record SignOutOfProduct : ICommand<ProductAccessReading>;

/// <summary>Forgets the pending deactivation code, once it has been entered.</summary>
public sealed record ForgetDeactivationCode : ICommand<ProductAccessReading>;

/// <summary>Reads this machine's code, which an offline key is made for.</summary>
public sealed record GetMachineCode : IQuery<string>;

/// <summary>Verifies an offline key, given as pasted, and keeps it when it holds.</summary>
public sealed record ActivateLicense(string Key) : ICommand<LicenseActivation>;

/// <summary>Reads a licence file and activates the key it holds.</summary>
public sealed record ActivateOfflineLicense(string Path) : ICommand<LicenseActivation>;

/// <summary>Removes the offline key from this machine, leaving a one-time deactivation code.</summary>
public sealed record DeactivateLicense : ICommand<LicenseDeactivation>;

/// <summary>Opens a page of the account site in the browser.</summary>
public sealed record OpenJalronorSitePage(JalronorSitePage Page) : ICommand;
