namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>A dialog field and the way to focus it, keyed by <see cref="Key"/>.</summary>
public sealed record ConnectionDialogField
{
   public required string Key { get; init; }
   /// <summary>
   /// Null when the field offers no way to take focus.
   /// </summary>
   public Func<ValueTask>? Focus { get; init; }
}
