using Jalronor.Sdk.Desktop.Ui.Components.Account;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Account;

public sealed class LicensePageTests : ExampleContext
{
    [Fact]
    public void TheSignedOutReadingShowsNoPlanAndTheDemoLeavesNoActionAvailable()
    {
        var page = Render<LicensePage>(p => p.AddCascadingValue(DesktopHostKind.Demo));

        page.WaitForAssertion(() => Assert.Equal("LicensePage_NoPlan", page.Find("[data-fact=plan]").GetAttribute("data-message")), TimeSpan.FromSeconds(5));
        Assert.NotEmpty(page.FindAll(".license-actions button"));
        Assert.All(page.FindAll(".license-actions button"), button => Assert.True(button.HasAttribute("disabled")));
        Assert.NotNull(page.Find("[data-message=LicensePage_UnavailableInTheDemo]"));
    }
}
