using Jalronor.Sdk.Desktop.About;
using Jalronor.Sdk.Desktop.Ui.Components.About;

namespace Jalronor.Sdk.Desktop.Ui.Tests.About;

public sealed class AboutDialogTests : ExampleContext
{
    [Fact]
    public void CopyInformationPutsTheVersionAndTheSystemOnTheClipboard()
    {
        var build = new RunningBuild { Version = "2.4.1", System = "Linux 6.1", Architecture = "x64" };
        var dialog = Render<AboutDialog>(p => p
            .Add(d => d.Name, "Example").Add(d => d.Logo, "logo.svg")
            .AddCascadingValue(build));

        Assert.Contains("2.4.1", dialog.Find("[data-fact=version]").TextContent);
        dialog.Find("[data-action=copy-information]").Click();

        var written = JSInterop.VerifyInvoke("navigator.clipboard.writeText");
        Assert.Equal("Example 2.4.1\nSystem: Linux 6.1 (x64)", written.Arguments[0]);
        Assert.NotNull(dialog.Find("[data-message=AboutDialog_InformationCopied]"));
    }
}
