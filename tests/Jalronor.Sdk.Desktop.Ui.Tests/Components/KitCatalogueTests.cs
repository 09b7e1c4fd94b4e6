using Jalronor.Sdk.Desktop.Ui.Screens.Components;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Components;

public sealed class KitCatalogueTests : ExampleContext
{
    [Fact]
    public void EachThemedRegionDrawsThePrimitivesTheAppsSamplesAndEveryColourGroup()
    {
        var catalogue = Render<KitCatalogue>(parameters => parameters
            .Add(p => p.Title, "Example kit")
            .Add(p => p.AppColours, [new ThemeColourGroup { Title = "In this app", Tokens = ["--app-accent"] }])
            .AddChildContent("<p class=\"own\">own sample</p>"));

        var regions = catalogue.FindAll("[data-kit-region]");
        Assert.Equal(["light", "dark", "light-header", "compact"], regions.Select(region => region.GetAttribute("data-kit-region")));
        Assert.Contains("theme-dark", regions[1].ClassName);
        Assert.Contains("density-compact", regions[3].ClassName);
        Assert.Contains("theme-light", regions[3].ClassName);
        Assert.Equal("Light", catalogue.Find("[data-kit-region=light] h2").TextContent);
        foreach (var region in regions)
        {
            Assert.Single(region.QuerySelectorAll("[data-primitive-samples]"));
            Assert.Single(region.QuerySelectorAll(".own"));
            // 22 shared colour groups, the app's, then identities, type, radii and shadows.
            Assert.Equal(27, region.QuerySelectorAll("[data-theme-samples] > section").Length);
            Assert.Equal("In this app", region.QuerySelector("section[data-app-colours] h3")!.TextContent);
        }
        Assert.Equal("Surfaces", catalogue.Find("[data-theme-samples] > section h3").TextContent);
    }
}
