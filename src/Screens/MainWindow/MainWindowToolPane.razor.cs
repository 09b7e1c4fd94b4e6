using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>
/// Wraps one stacked tool window's title and content in the frame
/// (<c>&lt;div class="main-window-tool"&gt;</c>). Keys pressed in the frame go to
/// <see cref="OnPress"/> with the window's name; focusing the frame or pressing a
/// pointer in it calls <see cref="OnEnter"/>.
/// </summary>
public sealed partial class MainWindowToolPane : ComponentBase, IHandleEvent
{
    /// <summary>Gets or sets the window's name, passed to <see cref="OnPress"/> and <see cref="OnEnter"/>.</summary>
    [Parameter, EditorRequired] public required string Name { get; set; }

    /// <summary>Gets or sets the callback that runs a tool window's bound key presses.</summary>
    [Parameter, EditorRequired] public required Func<string, KeyboardEventArgs, Task> OnPress { get; set; }

    /// <summary>Gets or sets the callback that runs when the frame is entered by focus or pointer.</summary>
    [Parameter, EditorRequired] public required Func<string, Task> OnEnter { get; set; }

    /// <summary>Gets or sets the frame's title and content, rendered inside the frame.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Runs the callback without the redraw that ComponentBase adds after each event, so key
    /// presses, focus and pointer presses never re-render the frame itself; the handlers own any
    /// redraw.
    /// </summary>
    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object? arg) => callback.InvokeAsync(arg);

    /// <summary>
    /// Passing the name lets one handler serve every stacked window.
    /// </summary>
    private Task PressAsync(KeyboardEventArgs key) => OnPress(Name, key);

    /// <summary>
    /// A click can raise both pointerdown and focusin, so OnEnter may run twice for one entry.
    /// </summary>
    private Task EnterAsync() => OnEnter(Name);
}
