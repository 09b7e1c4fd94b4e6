using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop.Ui.Example;
using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Jalronor.Sdk.Stubs.ProductAccess;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Account;

public sealed class AccountGateTests : IDisposable
{
    private readonly BunitContext _context = new();

    public AccountGateTests()
    {
        _context.JSInterop.Mode = JSRuntimeMode.Loose;
        _context.Services.AddExample(new ConfigurationBuilder().Build());
    }

    private RefusingProductAccess Server => _context.Services.GetRequiredService<RefusingProductAccess>();

    private IRenderedComponent<DesktopApp> Open() => _context.Render<DesktopApp>(app => app
        .Add(a => a.AppAssembly, typeof(ExampleServices).Assembly)
        .Add(a => a.Product, ExampleServices.Product));

    [Fact]
    public void A_sign_in_is_refused_and_an_empty_email_keeps_the_button_disabled()
    {
        var app = Open();
        app.WaitForElement(".sign-in");
        Assert.True(app.Find("[data-action=sign-in]").HasAttribute("disabled"));

        app.Find("input[type=text]").Input("someone@example.com");
        app.Find("input[type=password]").Input("any password");
        app.Find("[data-action=sign-in]").Click();

        app.WaitForAssertion(() => Assert.Equal("Gate_SignIn_InvalidCredential",
            app.Find("[data-state=refused]").GetAttribute("data-message")));
        Assert.Equal("signed-out", app.Find(".account-gate").GetAttribute("data-state"));
    }

    public void Dispose() => _context.Dispose();
}
