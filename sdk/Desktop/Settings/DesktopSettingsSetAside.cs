namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>Where an unreadable settings file was moved to, until the user dismisses the notice.</summary>
public sealed class DesktopSettingsSetAside
{
    private string? _path;

    public event Action? Changed;

    public string? Path => _path;

    public void SetAside(string path)
    {
        _path = path;
        Changed?.Invoke();
    }

    public void Dismiss()
    {
        if (Interlocked.Exchange(ref _path, null) is not null) Changed?.Invoke();
    }
}
