/*
 * Fills localized templates to build the clipboard text; the system line nests two more lookups, a
 * label and a system-with-architecture value, inside a fact template, and the lines are joined
 * with a bare newline on every platform.
 */
using Jalronor.Sdk.Desktop.About;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.About;

/// <summary>
///   The text Copy information puts on the clipboard: the product's name and version, then
///   the system fact, one per line.
/// </summary>
internal static class AboutLines
{
    /// <summary>
    /// The dialog passes its resolved version here, so a blank Version parameter arrives as the
    /// running build's version or as 0.0.0.
    /// </summary>
    public static string Information(string name, string version, RunningBuild running, IStringLocalizer<AboutDialog> text) => string.Join("\n",
                                                                                                                                            new[]
                                                                                                                                            {
                                                                                                                                                text["AboutDialog_Copied_Product", name, version],
                                                                                                                                                text["AboutDialog_Copied_Fact", text["AboutDialog_System"], text["AboutDialog_System_Value", running.System, running.Architecture]]
                                                                                                                                            });
}
