using Jalronor.Sdk.Desktop.Ui.Example.Components;
using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.App;

public sealed class DesktopAppTests : ExampleContext
{
    [Fact]
    public void AnUnknownAddressShowsTheNotFoundScreenWithTheAddressAndABackLink()
    {
        var navigation = Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo("/nowhere/to-be?found=1");

        var app = Render<DesktopApp>(parameters => parameters
            .Add(p => p.AppAssembly, typeof(Routes).Assembly)
            .Add(p => p.Brand, "<span class=\"brand\">Example</span>"));

        app.WaitForAssertion(() => Assert.Equal("/nowhere/to-be?found=1", app.Find("code.not-found-address").TextContent));
        Assert.Equal("Nothing here", app.Find("h1.not-found-title").TextContent);
        Assert.Single(app.FindAll(".welcome-menu .brand"));
        var back = app.Find("a[data-action=back]");
        Assert.Equal(navigation.BaseUri, back.GetAttribute("href"));
        Assert.Equal("Back to the start", back.TextContent);

        navigation.NavigateTo("/");
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".not-found")));
    }
}
