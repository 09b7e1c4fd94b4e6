/*
 * Checks that QuitShortcut starts a key listener through its script module when rendered, asks the
 * host to close only on Ctrl+Q, and stops the listener when disposed.
 */
using Jalronor.Sdk.Desktop.Ui.Components.Shell;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Shell;

public sealed class QuitShortcutTests : ExampleContext
{
    [Fact]
    public async Task TheQuitKeysAskTheHostToCloseAndOtherKeysDoNot()
    {
        var script = JSInterop.SetupModule(QuitShortcut.Script);
        // The handle 7 that listen returns must be handed back to stop, which the second setup
        // matches on.
        script.Setup<int>("listen", _ => true).SetResult(7);
        script.SetupVoid("stop", 7);

        var shortcut = Render<QuitShortcut>();
        script.VerifyInvoke("listen");

        await shortcut.InvokeAsync(() => shortcut.Instance.PressAsync(new KeyboardEventArgs { Key = "w", CtrlKey = true }));
        // Ctrl+W is not a quit key here, so no close call may be recorded.
        Assert.Empty(JSInterop.Invocations["close"]);

        await shortcut.InvokeAsync(() => shortcut.Instance.PressAsync(new KeyboardEventArgs { Key = "q", CtrlKey = true }));
        JSInterop.VerifyInvoke("close");

        await DisposeComponentsAsync();
        script.VerifyInvoke("stop");
    }
}
