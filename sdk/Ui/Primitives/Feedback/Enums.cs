namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>What a hint tells of: nothing in particular, or how something went.</summary>
public enum HintStatus
{
    None,
    Success,
    Warning,
    Error,
}

/// <summary>Where a tooltip shows beside what it describes.</summary>
public enum TooltipPlacement
{
    Below,
    BelowEnd,
    Left,
    Right,
    Top,
}

/// <summary>The colour of a project's initials; Automatic when none was chosen.</summary>
public enum ProjectColor
{
    Sapphire,
    Emerald,
    Magenta,
    Amber,
    Coral,
    Azure,
    Olive,
    Violet,
    Teal,
    Automatic,
}

/// <summary>The tone of a status mark; absent where the mark is neutral.</summary>
public enum StatusTone
{
    Success,
    Information,
    Warning,
    Error,
    Accent,
}

/// <summary>What a tooltip's target points its description at.</summary>
public sealed record TooltipTarget(string DescribedBy);
