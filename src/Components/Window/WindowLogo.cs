/*
 * Draws the program's logo from Logo as a 16 by 16 image inside an aria-hidden container, so
 * assistive technology skips it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Components.Window;

/// <summary>
/// The program's own symbol in the title bar, drawn at 16 by 16 pixels.
/// </summary>
public sealed class WindowLogo : ComponentBase
{
    [Parameter, EditorRequired]
    public required string Logo { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "window-logo");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.OpenElement(3, "img");
        builder.AddAttribute(4, "class", "window-logo-image");
        builder.AddAttribute(5, "src", Logo);
        builder.AddAttribute(6, "width", "16");
        builder.AddAttribute(7, "height", "16");
        // With no value given, the attribute is rendered with no value, so screen readers treat
        // the image as decorative.
        builder.AddAttribute(8, "alt");
        builder.CloseElement();
        builder.CloseElement();
    }
}
