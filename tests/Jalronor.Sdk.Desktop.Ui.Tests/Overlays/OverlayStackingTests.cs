using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Overlays;

public sealed class OverlayStackingTests
{
    [Fact]
    public void An_alert_opened_over_a_dialog_is_stacked_over_the_dialogs_backdrop() =>
        Assert.True(ZIndex("sdk/wwwroot/jalronor.css", "alert-backdrop") > ZIndex("sdk/Ui/Components/Overlays/Dialog.razor.css", "dialog-backdrop"));

    /// <summary>The z-index of the rule for <paramref name="selector"/> in the stylesheet <paramref name="file"/> of the checkout.</summary>
    private static int ZIndex(string file, string selector, [CallerFilePath] string here = "") => int.Parse(Regex.Match(
        File.ReadAllText(Path.GetFullPath(Path.Combine(here, "../../../..", file))), $@"\.{selector} {{[^}}]*z-index: (\d+)").Groups[1].Value);
}
