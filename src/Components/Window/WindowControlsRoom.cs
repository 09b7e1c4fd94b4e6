using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Components.Window;

/// <summary>
/// Keeps room in the title bar for the window's controls, hidden from assistive technology.
/// </summary>
public sealed class WindowControlsRoom : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The caller's content fills the room, and the room is hidden from assistive technology.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "window-controls-room");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
