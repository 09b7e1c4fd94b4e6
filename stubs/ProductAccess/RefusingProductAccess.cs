// Stand-in for the product-access (licence) server and the identity service behind it, which can't
// be had here. It ALWAYS REFUSES: every sign-in, verification, declaration, offline key and licence
// file is refused, and no answer ever grants access. It starts signed out; only a test's own call
// (Refuse, LeaveDeactivationCode) may put it into another standing, and never a granting one.
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Identity.Contracts;

namespace Jalronor.Sdk.Stubs.ProductAccess;

/// <summary>The handlers of the product-access messages, answered by a licence server that refuses.</summary>
public sealed class RefusingProductAccess(string product, Uri site, IExternalLinks browser) :
    IQueryHandler<GetProductStanding, ProductAccessReading>,
    ICommandHandler<SignInToProduct, ProductAccessAnswer>,
    ICommandHandler<CheckProductAccessAgain, ProductAccessReading>,
    ICommandHandler<ResendProductVerification, ProductAccessAnswer>,
    ICommandHandler<DeclareNonCommercialUse, ProductAccessReading>,
    ICommandHandler<WithdrawNonCommercialUse, ProductAccessReading>,
    ICommandHandler<SignOutOfProduct, ProductAccessReading>,
    ICommandHandler<ForgetDeactivationCode, ProductAccessReading>,
    IQueryHandler<GetMachineCode, string>,
    ICommandHandler<ActivateLicense, LicenseActivation>,
    ICommandHandler<ActivateOfflineLicense, LicenseActivation>,
    ICommandHandler<DeactivateLicense, LicenseDeactivation>,
    ICommandHandler<OpenJalronorSitePage>
{
    private readonly Lock _lock = new();
    private ProductStanding _standing = ProductStanding.SignedOut;
    private Person? _person;
    private bool _administers;
    private string? _pendingCode;

    /// <summary>
    /// Puts the stand-in into a refusing <paramref name="standing"/>: signed out, unreachable, or
    /// signed in as <paramref name="email"/> with no plan, an unverified e-mail or the machine limit.
    /// </summary>
    public void Refuse(ProductStanding standing, string? email = null, bool administersBilling = false)
    {
        bool signedIn = standing is ProductStanding.NoPlan or ProductStanding.UnverifiedEmail or ProductStanding.MachineLimitReached;
        if (!signedIn && standing is not (ProductStanding.SignedOut or ProductStanding.Unreachable))
        {
            throw new ArgumentOutOfRangeException(nameof(standing), standing, "The stand-in only refuses.");
        }

        if (signedIn) ArgumentException.ThrowIfNullOrWhiteSpace(email);
        lock (_lock)
        {
            _standing = standing;
            _person = signedIn ? new Person(email!) : null;
            _administers = signedIn && administersBilling;
        }
    }

    /// <summary>Leaves a deactivation code behind, as a removed offline key does, to be entered on the site.</summary>
    public void LeaveDeactivationCode(string code)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(code);
        lock (_lock)
        {
            _standing = ProductStanding.AwaitingDeactivationCode;
            _person = null;
            _administers = false;
            _pendingCode = code;
        }
    }

    /// <summary>The account site's address of <paramref name="page"/>.</summary>
    public Uri AddressOf(JalronorSitePage page) => new(site, page switch
    {
        JalronorSitePage.SignUp => "sign-up",
        JalronorSitePage.ForgotPassword => "password/forgot",
        JalronorSitePage.Pricing => "pricing",
        JalronorSitePage.Subscription => "account/subscription",
        _ => "account",
    });

    private ProductAccessReading Read()
    {
        lock (_lock)
        {
            return new ProductAccessReading
            {
                Standing = _standing,
                OfflineActivationPage = new Uri(site, "offline"),
                PendingDeactivationCode = _pendingCode,
                AdministersBilling = _administers,
                Person = _person,
                Product = product,
                Name = _person?.Email,
            };
        }
    }

    private bool Unreachable
    {
        get
        {
            lock (_lock) return _standing == ProductStanding.Unreachable;
        }
    }

    public Task<ProductAccessReading> HandleAsync(GetProductStanding query, CancellationToken cancellationToken) =>
        Task.FromResult(Read());

    /// <summary>No account is known to the stand-in, so every sign-in is refused.</summary>
    public Task<ProductAccessAnswer> HandleAsync(SignInToProduct command, CancellationToken cancellationToken) =>
        Task.FromResult(new ProductAccessAnswer(
            Unreachable ? ProductRefusal.Unreachable : ProductRefusal.InvalidCredential, null, Read()));

    public Task<ProductAccessReading> HandleAsync(CheckProductAccessAgain command, CancellationToken cancellationToken) =>
        Task.FromResult(Read());

    /// <summary>No e-mail is sent from here.</summary>
    public Task<ProductAccessAnswer> HandleAsync(ResendProductVerification command, CancellationToken cancellationToken) =>
        Task.FromResult(new ProductAccessAnswer(
            Unreachable ? ProductRefusal.Unreachable : ProductRefusal.Refused, null, Read()));

    /// <summary>The declaration is not recorded: the standing stays as it was.</summary>
    public Task<ProductAccessReading> HandleAsync(DeclareNonCommercialUse command, CancellationToken cancellationToken) =>
        Task.FromResult(Read());

    public Task<ProductAccessReading> HandleAsync(WithdrawNonCommercialUse command, CancellationToken cancellationToken) =>
        Task.FromResult(Read());

    public Task<ProductAccessReading> HandleAsync(SignOutOfProduct command, CancellationToken cancellationToken)
    {
        lock (_lock)
        {
            _person = null;
            _administers = false;
            _standing = _pendingCode is null ? ProductStanding.SignedOut : ProductStanding.AwaitingDeactivationCode;
        }

        return Task.FromResult(Read());
    }

    public Task<ProductAccessReading> HandleAsync(ForgetDeactivationCode command, CancellationToken cancellationToken)
    {
        lock (_lock)
        {
            _pendingCode = null;
            if (_standing == ProductStanding.AwaitingDeactivationCode) _standing = ProductStanding.SignedOut;
        }

        return Task.FromResult(Read());
    }

    /// <summary>A code computed from this machine's name, system, architecture and id, in groups of four.</summary>
    public Task<string> HandleAsync(GetMachineCode query, CancellationToken cancellationToken)
    {
        const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
        string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : string.Empty;
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(string.Join('\n',
            Environment.MachineName, RuntimeInformation.OSDescription, RuntimeInformation.OSArchitecture, id)));
        var code = new StringBuilder();
        for (int i = 0; i < 32; i++)
        {
            if (i > 0 && i % 4 == 0) code.Append('-');
            code.Append(Alphabet[hash[i] % 32]);
        }

        return Task.FromResult(code.ToString());
    }

    /// <summary>The stand-in holds no signing key, so no text verifies as a key of it.</summary>
    public Task<LicenseActivation> HandleAsync(ActivateLicense command, CancellationToken cancellationToken) =>
        Task.FromResult(new LicenseActivation(OfflineActivationRefusal.NotAKey, Read()));

    public async Task<LicenseActivation> HandleAsync(ActivateOfflineLicense command, CancellationToken cancellationToken)
    {
        string key;
        try
        {
            key = await File.ReadAllTextAsync(command.Path, cancellationToken);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return new LicenseActivation(OfflineActivationRefusal.Unreadable, Read());
        }

        return await HandleAsync(new ActivateLicense(key), cancellationToken);
    }

    /// <summary>No offline key is ever in force here, so there is none to remove and no code is left.</summary>
    public Task<LicenseDeactivation> HandleAsync(DeactivateLicense command, CancellationToken cancellationToken) =>
        Task.FromResult(new LicenseDeactivation(Read()));

    public Task HandleAsync(OpenJalronorSitePage command, CancellationToken cancellationToken) =>
        browser.OpenAsync(AddressOf(command.Page), cancellationToken);
}
