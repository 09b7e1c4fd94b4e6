using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>
/// One titled tab the connection dialog shows: its head, its own content, and its fields with their <see cref="ConnectionDialogField.Focus">focus</see>.
/// </summary>
public sealed record ConnectionDialogTab
{
   /// <summary>
   /// Identifies the tab apart from its shown label.
   /// </summary>
   public required string Key { get; init; }
   public required string Label { get; init; }
   public required RenderFragment Content { get; init; }

   /// <summary>
   /// The fields this tab holds, each keyed by name.
   /// </summary>
   public IReadOnlyList<ConnectionDialogField> Fields { get; init; } = [];
}
