namespace Jalronor.Sdk.Ui;

/// <summary>Shortcut texts that stand for no fixed key.</summary>
public static class KeyGestures
{
    /// <summary>A shortcut the user has yet to choose: it reads as nothing.</summary>
    public const string User = "";
}
