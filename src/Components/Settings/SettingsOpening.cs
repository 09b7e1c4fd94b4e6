namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

/// Whether the settings window is open, and the one thing that opens
/// it.
public sealed class SettingsOpening
{
    public event Action? Changed;

    public bool IsOpen { get; private set; }

    public void Open()
    {
        // Open and Close raise Changed only when the state actually flips, so repeated calls
        // notify nobody.
        if (IsOpen) return;
        IsOpen = true;
        Changed?.Invoke();
    }

    public void Close()
    {
        if (!IsOpen) return;
        IsOpen = false;
        Changed?.Invoke();
    }
}
