using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Ui.Example;
using Jalronor.Sdk.Desktop.Window;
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

        // The routes stand behind the account gate, which the licence stand-in never opens: the
        // screen the router shows for an unknown address is drawn here as it draws it.
        var app = Render<NotFoundScreen>(parameters => parameters
            .AddCascadingValue(ChromelessDesktopWindow.Instance));

        app.WaitForAssertion(() => Assert.Equal("/nowhere/to-be?found=1", app.Find("code.not-found-address").TextContent));
        Assert.Equal("Nothing here", app.Find("h1.not-found-title").TextContent);
        var back = app.Find("a[data-action=back]");
        Assert.Equal(navigation.BaseUri, back.GetAttribute("href"));
        Assert.Equal("Back to the start", back.TextContent);

        navigation.NavigateTo("/elsewhere");
        app.WaitForAssertion(() => Assert.Equal("/elsewhere", app.Find("code.not-found-address").TextContent));
    }

    [Fact]
    public async Task TheWindowTakesTheKeptThemeAndDensityAndFollowsAChange()
    {
        var dispatcher = Services.GetRequiredService<IDispatcher>();
        await dispatcher.SendAsync(new SaveDesktopSettings(new DesktopSettings { Theme = DesktopTheme.Dark }));
        var app = Render<DesktopApp>(parameters => parameters.Add(p => p.AppAssembly, typeof(ExampleServices).Assembly));
        app.WaitForAssertion(() => Assert.Equal("desktop-app theme-dark density-regular", app.Find(".desktop-app").ClassName));

        await dispatcher.SendAsync(new SaveDesktopSettings(new DesktopSettings { Theme = DesktopTheme.LightWithLightHeader, Density = DesktopDensity.Compact }));
        app.WaitForAssertion(() => Assert.Equal("desktop-app theme-light theme-light-header density-compact", app.Find(".desktop-app").ClassName));
    }
}
