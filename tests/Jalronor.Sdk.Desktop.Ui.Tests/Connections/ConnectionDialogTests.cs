using Jalronor.Sdk.Desktop.Ui.Example.Components.Connections;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Connections;

/// <summary>The example's new-connection dialog, as the welcome page opens it.</summary>
public sealed class ConnectionDialogTests : ExampleContext
{
    [Fact]
    public void Saving_goes_to_the_tab_of_the_first_refused_field_and_saves_once_every_field_is_accepted()
    {
        (string Name, string? Folder)? saved = null;
        var dialog = Render<ConnectionDialog>(ps => ps.Add(p => p.OnSave, connection => saved = connection));
        dialog.Find("[data-action=save]").Click();
        Assert.Equal("Enter a name.", dialog.Find("[data-field=name]").ParentElement!.ParentElement!.QuerySelector(".text-field-error")!.TextContent);

        dialog.Find("#connection-name").Input("Reports");
        dialog.FindAll("[role=tab]").Single(tab => tab.GetAttribute("data-tab") == "ssh").Click();
        dialog.WaitForElement("#ssh-tunnel [data-value=ssh]").Click();
        dialog.FindAll("[role=tab]").Single(tab => tab.GetAttribute("data-tab") == "credentials").Click();
        dialog.WaitForElement("#user-user").Input("ada");
        dialog.Find("#user-password").Input("secret");
        dialog.Find("[data-action=save]").Click();
        Assert.Equal("true", dialog.Find("[data-tab=ssh]").GetAttribute("aria-selected"));
        Assert.Equal("SshTunnelFields_HostRequired", dialog.Find("#ssh-host").GetAttribute("data-refusal"));

        dialog.WaitForElement("#ssh-tunnel [data-value=none]").Click();
        dialog.Find("[data-action=save]").Click();
        Assert.Equal(("Reports", null), saved);
    }
}
