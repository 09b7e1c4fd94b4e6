namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

/// <summary>What an <see cref="UnsavedChangesAlert"/> asks to do with tabs holding unsaved changes.</summary>
public enum UnsavedChangesAction
{
    /// <summary>Close the tabs.</summary>
    Close,

    /// <summary>Quit the program.</summary>
    Quit,

    /// <summary>Restart the program.</summary>
    Restart,
}
