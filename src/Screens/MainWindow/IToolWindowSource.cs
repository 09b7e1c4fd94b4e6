using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>
/// A tool window whose title-row actions and content are drawn through <see cref="ToolWindowPart"/>:
/// it raises <see cref="Drawn"/> after each draw, so the parts showing it draw again.
/// </summary>
public interface IToolWindowSource
{
    /// <summary>The actions of the tool window's title row.</summary>
    RenderFragment? Actions { get; }

    /// <summary>The tool window's content.</summary>
    RenderFragment? Content { get; }

    /// <summary>Raised after the tool window draws.</summary>
    event Action Drawn;
}

/// <summary>The slot of a tool window a <see cref="ToolWindowPart"/> draws.</summary>
public enum ToolWindowSlot
{
    Content,
    Actions,
}
