using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>
/// The editor pane — the main window's centre.
/// </summary>
public sealed class MainWindowCentre : ComponentBase, IHandleEvent
{
    /// <summary>
    /// Whether this box is hidden outright.
    /// </summary>
    [Parameter]
    public bool Hidden { get; set; }

    /// <summary>
    /// Runs when anything in this box receives focus or a pointer goes down on it.
    /// </summary>
    [Parameter, EditorRequired]
    public required Func<string?, Task> OnEnter { get; set; }

    /// <summary>
    /// The editor pane.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Runs the handler without rendering this box again afterwards.
    /// </summary>
    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object? arg) => callback.InvokeAsync(arg);

    /// <summary>
    /// Both focus and pointer events report null to OnEnter.
    /// </summary>
    private Task EnterAsync() => OnEnter(null);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "main");
        builder.AddAttribute(1, "class", "main-window-centre");
        // A false value leaves the hidden attribute out of the rendered markup, so the box shows.
        builder.AddAttribute(2, "hidden", Hidden);
        // Focus entering any descendant bubbles up as focusin, so focus anywhere in the pane
        // counts.
        builder.AddAttribute(3, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, EnterAsync));
        builder.AddAttribute(4, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, EnterAsync));
        builder.AddAttribute(5, "b-5yh7jkbqvd");
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }
}
