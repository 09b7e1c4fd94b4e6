// Stand-in for the system's list of programs that open at sign-in: the choice is kept in
// sign-in.json of the per-user data folder, where the native shell would write the system's entry.
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Reopening;

namespace Jalronor.Sdk.Stubs.Settings;

public sealed class SignInRegistrationStandIn(DesktopDataFolder folder) : ISignInRegistration
{
    private const string FileName = "sign-in.json";

    public async Task<ReopeningChoice> ReadAsync(CancellationToken cancellationToken) =>
        new(true, await folder.ReadAsync<bool>(FileName, cancellationToken));

    public Task SetAsync(bool atStart, CancellationToken cancellationToken) =>
        folder.WriteAsync(FileName, atStart, cancellationToken);
}
