namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

// One group heading and the tokens it lists.
public sealed record ThemeColourGroup
{
	/// <summary>
	/// For the catalogue's groups this is a key into the localizer; for groups passed in through
	/// AppColours it is shown as given.
	/// </summary>
	public required string Title { get; init; }

	/// <summary>
	/// Each entry is a CSS custom property name, written with its leading dashes, because it is
	/// placed inside var() as it stands.
	/// </summary>
	public required IReadOnlyList<string> Tokens { get; init; }
}
