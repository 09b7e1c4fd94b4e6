namespace Jalronor.Sdk.Ui.Theme;

/// <summary>The look of a themed region.</summary>
public enum ThemeAppearance
{
    Light,
    Dark,

    /// <summary>The light look with a light header instead of the dark one.</summary>
    LightHeader,
}

/// <summary>How closely a themed region sets its controls.</summary>
public enum ThemeDensity
{
    Regular,
    Compact,
}

/// <summary>The classes that give an element and what it holds a theme's custom properties.</summary>
public static class ThemeClasses
{
    /// <summary>
    /// The class list of <paramref name="appearance"/> at <paramref name="density"/>. Every class
    /// sets all of its tokens, so regions can sit side by side or inside one another.
    /// </summary>
    public static string For(ThemeAppearance appearance, ThemeDensity density) =>
        (appearance switch
        {
            ThemeAppearance.Dark => "theme-dark",
            ThemeAppearance.LightHeader => "theme-light theme-light-header",
            _ => "theme-light",
        }) + (density == ThemeDensity.Compact ? " density-compact" : " density-regular");
}
