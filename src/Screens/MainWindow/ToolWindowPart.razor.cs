using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>
/// Renders one <see cref="ToolWindowSlot"/> of the source tool window and redraws
/// when the tool window's next draw changes that slot. The source is plain
/// (non-reactive) view state, so this component listens to the tool window's
/// <see cref="IToolWindowSource.Drawn"/> event and redraws itself when it fires.
/// </summary>
public sealed class ToolWindowPart : ComponentBase, IDisposable
{
    /// <summary>
    /// The source currently subscribed to, kept so that a changed Source can be unsubscribed.
    /// </summary>
    private IToolWindowSource? _listened;

    /// <summary>Gets or sets the tool window to render from.</summary>
    [Parameter] public IToolWindowSource? Source { get; set; }

    /// <summary>
    /// Gets or sets the slot to render: <see cref="ToolWindowSlot.Actions"/> (the title row) or
    /// <see cref="ToolWindowSlot.Content"/> (the detail under it).
    /// </summary>
    [Parameter] public ToolWindowSlot Slot { get; set; }

    /// <inheritdoc />
    public void Dispose() => Listen(null);

    /// <inheritdoc />
    protected override void OnParametersSet() => Listen(Source);

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // With no source, nothing is rendered.
        if (Source != null)
            builder.AddContent(0, Slot == ToolWindowSlot.Actions ? Source.Actions : Source.Content);
    }

    private void Listen(IToolWindowSource? source)
    {
        // Parameters are set on every parent render; skipping the same source avoids a second
        // subscription and a double redraw per Drawn.
        if (ReferenceEquals(_listened, source))
            return;

        // Unsubscribe before switching, or the old source keeps this component alive and redrawing
        // it.
        if (_listened != null)
            _listened.Drawn -= Redraw;

        _listened = source;

        if (source != null)
            source.Drawn += Redraw;
    }

    // Drawn fires after the tool window draws, so StateHasChanged carries its new markup in.
    private void Redraw() => StateHasChanged();
}
