using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Ui.Example;
using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Jalronor.Sdk.Stubs.Browser;
using Jalronor.Sdk.Stubs.ProductAccess;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Account;

/// <summary>The account gate around the example's routes, with the licence server that always refuses.</summary>
public sealed class AccountGateTests() : ExampleContext(new Dictionary<string, string?>
{
    ["Desktop:Host"] = "Desktop",
    ["Stubs:FileToOpen"] = "no-such-folder/key.lic",
})
{
    private RefusingProductAccess Server => Services.GetRequiredService<RefusingProductAccess>();

    private IRenderedComponent<DesktopApp> Open(string state)
    {
        var app = Render<DesktopApp>(parameters => parameters
            .Add(p => p.AppAssembly, typeof(ExampleServices).Assembly)
            .Add(p => p.Product, ExampleServices.Product));
        app.WaitForAssertion(() => Assert.Equal(state, app.Find(".account-gate").GetAttribute("data-state")));
        return app;
    }

    private static void WaitFor(IRenderedComponent<DesktopApp> app, string state) =>
        app.WaitForAssertion(() => Assert.Equal(state, app.Find(".account-gate").GetAttribute("data-state")));

    [Fact]
    public void ASignInIsRefusedAndAnEmptyEmailKeepsTheButtonDisabled()
    {
        var app = Open("signed-out");
        app.Find("input[type=password]").Input("any password");
        Assert.True(app.Find("[data-action=sign-in]").HasAttribute("disabled"));

        app.Find("input[type=text]").Input(" someone@example.com ");
        app.Find("[data-action=sign-in]").Click();

        app.WaitForAssertion(() => Assert.Equal("Gate_SignIn_InvalidCredential",
            app.Find("[data-state=refused]").GetAttribute("data-message")));
        Assert.Equal("The e-mail or password is not right.", app.Find("[data-state=refused]").TextContent.Trim());
        Assert.Equal("signed-out", app.Find(".account-gate").GetAttribute("data-state"));
    }

    [Fact]
    public async Task OfflineActivationShowsTheMachineCodeAndRefusesAKeyAndAFile()
    {
        string code = await Services.GetRequiredService<IDispatcher>().QueryAsync(new GetMachineCode());
        var app = Open("signed-out");

        app.Find("[data-action=offline]").Click();
        WaitFor(app, "offline-activation");
        Assert.Equal(code, app.Find("textarea[readonly]").GetAttribute("value"));

        app.Find("textarea:not([readonly])").Input("not a key at all");
        app.Find("[data-action=activate]").Click();
        app.WaitForAssertion(() => Assert.Equal("Offline_Refusal_NotAKey",
            app.Find(".offline-activation-refusal").GetAttribute("data-message")));

        app.Find("[data-action=open-file]").Click();
        app.WaitForAssertion(() => Assert.Equal("Offline_Refusal_Unreadable",
            app.Find(".offline-activation-refusal").GetAttribute("data-message")));
        Assert.Equal("offline-activation", app.Find(".account-gate").GetAttribute("data-state"));
    }

    [Fact]
    public void TheNonCommercialDeclarationIsRefused()
    {
        var app = Open("signed-out");

        app.Find("[data-action=non-commercial]").Click();
        WaitFor(app, "non-commercial");
        app.Find("[data-action=confirm-non-commercial]").Click();

        WaitFor(app, "signed-out");
        Assert.NotEmpty(app.FindAll(".sign-in"));
    }

    [Fact]
    public void TheUnreachableNoticeTriesAgain()
    {
        Server.Refuse(ProductStanding.Unreachable);
        var app = Open("unreachable");
        Assert.Equal("Gate_Unreachable_Text", app.Find(".account-notice-banner").GetAttribute("data-message"));

        Server.Refuse(ProductStanding.SignedOut);
        app.Find("[data-action=try-again]").Click();

        WaitFor(app, "signed-out");
    }

    [Fact]
    public void TheDeactivationCodeIsShownUntilItIsReleased()
    {
        Server.LeaveDeactivationCode("K7Q2-9XPL");
        var app = Open("deactivation-code");
        Assert.Equal("K7Q2-9XPL", app.Find(".deactivation-code textarea").GetAttribute("value"));
        Assert.Empty(app.FindAll(".sign-in"));

        app.Find("[data-action=released]").Click();

        WaitFor(app, "signed-out");
        Assert.Empty(app.FindAll(".deactivation-code"));
    }

    [Fact]
    public void WithNoPlanAMemberChecksAgainOrSignsOut()
    {
        Server.Refuse(ProductStanding.NoPlan, "member@example.com");
        var app = Open("no-plan");
        Assert.Empty(app.FindAll("[data-action=subscribe]"));
        Assert.Equal("member", app.Find(".no-plan [data-state]").GetAttribute("data-state"));

        app.Find("[data-action=check-again]").Click();
        WaitFor(app, "no-plan");
        app.Find("[data-action=sign-out]").Click();

        WaitFor(app, "signed-out");
    }

    [Fact]
    public void AnUnverifiedEmailIsNamedAndItsResendingRefused()
    {
        Server.Refuse(ProductStanding.UnverifiedEmail, "new@example.com");
        var app = Open("unverified");
        Assert.Contains("new@example.com", app.Find(".account-notice-banner").TextContent);

        app.Find("[data-action=resend]").Click();

        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("[data-message=Gate_Unverified_NotResent]")));
        Assert.Equal("unverified", app.Find(".account-gate").GetAttribute("data-state"));
    }

    [Fact]
    public void AtTheMachineLimitAnAdministratorManagesMachinesOnTheSite()
    {
        Server.Refuse(ProductStanding.MachineLimitReached, "owner@example.com", administersBilling: true);
        var app = Open("machine-limit");
        Assert.Equal("Gate_MachineLimit_Owner", app.Find(".account-notice-banner").GetAttribute("data-message"));

        app.Find("[data-action=manage-machines]").Click();

        app.WaitForAssertion(() => Assert.Equal(Server.AddressOf(JalronorSitePage.Subscription),
            Assert.Single(Services.GetRequiredService<RecordingBrowser>().Opened)));
        Assert.Equal("machine-limit", app.Find(".account-gate").GetAttribute("data-state"));
    }
}
