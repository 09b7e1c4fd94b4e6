using Jalronor.Sdk.Desktop.Ui.Example.Components.Connections;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Connections;

/// <summary>The example's new-connection dialog, as the welcome page opens it.</summary>
public sealed class ConnectionDialogTests : ExampleContext
{
    [Fact]
    public async Task Saving_goes_to_the_tab_of_the_first_refused_field_and_saves_once_every_field_is_accepted()
    {
        (string Name, string? Folder)? saved = null;
        var dialog = Render<ConnectionDialog>(ps => ps.Add(p => p.OnSave, connection => saved = connection));
        // The dialog draws again on its own (its size is read), so each step finds and acts at once.
        Task Act(Action act) => dialog.InvokeAsync(act);
        Task Tab(string key) => Act(() => dialog.FindAll("[role=tab]").Single(tab => tab.GetAttribute("data-tab") == key).Click());

        await Act(() => dialog.Find("[data-action=save]").Click());
        Assert.Equal("Enter a name.", dialog.Find("[data-field=name]").ParentElement!.ParentElement!.QuerySelector(".text-field-error")!.TextContent);

        await Act(() => dialog.Find("#connection-name").Input("Reports"));
        await Tab("ssh");
        await Act(() => dialog.Find("#ssh-tunnel [data-value=ssh]").Click());
        await Tab("credentials");
        await Act(() => dialog.Find("#user-user").Input("ada"));
        await Act(() => dialog.Find("#user-password").Input("secret"));
        await Act(() => dialog.Find("[data-action=save]").Click());
        Assert.Equal("true", dialog.Find("[data-tab=ssh]").GetAttribute("aria-selected"));
        Assert.Equal("SshTunnelFields_HostRequired", dialog.Find("#ssh-host").GetAttribute("data-refusal"));

        await Act(() => dialog.Find("#ssh-tunnel [data-value=none]").Click());
        await Act(() => dialog.Find("[data-action=save]").Click());
        Assert.Equal(("Reports", null), saved);
    }
}
