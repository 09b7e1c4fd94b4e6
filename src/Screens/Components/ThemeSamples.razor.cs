using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

/// <summary>
/// Rendered by hand rather than from markup so the same sequence numbers apply on every render;
/// Scope is added to every element so the scoped stylesheet's selectors still match.
/// </summary>
public sealed class ThemeSamples : ComponentBase
{
	/// <summary>
	/// Must equal the attribute the scoped stylesheet is compiled against; if the two differ, no
	/// scoped rule applies to this component.
	/// </summary>
	private const string Scope = "b-vwixsznub0";

	/// <summary>
	/// The last AppColours list laid out, compared by reference so a parent passing the same list
	/// again causes no rebuild.
	/// </summary>
	private IReadOnlyList<ThemeColourGroup>? _appColoursLaidOut;
	/// <summary>
	/// Set when the groups were rebuilt and cleared by ShouldRender, so the component re-renders
	/// only after a new AppColours list.
	/// </summary>
	private bool _laidOutAgain;
	private IReadOnlyList<(ThemeColourGroup Group, string Heading, bool FromApp)> _colourGroups = [];

	[Inject]
	private IStringLocalizer<ThemeSamples> Text { get; set; } = null!;

	[Parameter]
	public IReadOnlyList<ThemeColourGroup> AppColours { get; set; } = [];

	// The catalogue's groups take their localized heading; the app's own groups
	// already carry theirs.
	protected override void OnParametersSet()
	{
		// Same instance means nothing new to lay out; a list changed in place under the same
		// reference is not picked up.
		if (ReferenceEquals(AppColours, _appColoursLaidOut))
		{
			return;
		}

		_appColoursLaidOut = AppColours;
		_laidOutAgain = true;

		// Catalogue groups come first and the app's follow, so app colours always appear after the
		// built-in ones.
		var groups = new List<(ThemeColourGroup Group, string Heading, bool FromApp)>(ThemeCatalogue.Colours.Count + AppColours.Count);
		foreach (var group in ThemeCatalogue.Colours)
		{
			// Looked up once per new AppColours list, so a culture change alone does not refresh
			// the headings.
			groups.Add((group, Text[group.Title].Value, false));
		}

		foreach (var group in AppColours)
		{
			groups.Add((group, group.Title, true));
		}

		_colourGroups = groups;
	}

	/// <summary>
	/// Renders other than the first happen only after a new AppColours list; a parent re-render
	/// with the same list repaints nothing.
	/// </summary>
	protected override bool ShouldRender()
	{
		var repaint = _laidOutAgain;
		_laidOutAgain = false;
		return repaint;
	}

	/// <summary>
	/// A translucent token is drawn as a one-colour gradient over its surface, so the swatch shows
	/// what the colour looks like in use. For --header-hover this gives "background:
	/// linear-gradient(var(--header-hover), var(--header-hover)), var(--header-surface)".
	/// </summary>
	private static string Paint(string token)
		=> ThemeCatalogue.LaidOn.TryGetValue(token, out var surface)
			? $"background: linear-gradient(var({token}), var({token})), var({surface})"
			: $"background-color: var({token})";

	/// <summary>
	/// For "ocean" this gives "linear-gradient(135deg, var(--identity-ocean-from),
	/// var(--identity-ocean-to))".
	/// </summary>
	private static string Gradient(string identity)
		=> $"background-image: linear-gradient(135deg, var(--identity-{identity}-from), var(--identity-{identity}-to))";

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "theme-samples");
		__builder.AddAttribute(2, "data-theme-samples");
		__builder.AddAttribute(3, Scope);

		foreach (var (group, heading, fromApp) in _colourGroups)
		{
			__builder.OpenElement(4, "section");
			__builder.AddAttribute(5, "class", "theme-samples-group");
			__builder.AddAttribute(6, "aria-label", heading);
			// Lets style or tests tell groups passed in through AppColours from the catalogue's.
			__builder.AddAttribute(7, "data-app-colours", fromApp);
			__builder.AddAttribute(8, Scope);
			__builder.OpenElement(9, "h3");
			__builder.AddAttribute(10, "class", "theme-samples-title");
			__builder.AddAttribute(11, Scope);
			__builder.AddContent(12, heading);
			__builder.CloseElement();
			__builder.AddMarkupContent(13, "\n            ");
			__builder.OpenElement(14, "ul");
			__builder.AddAttribute(15, "class", "theme-samples-swatches");
			__builder.AddAttribute(16, Scope);
			foreach (var token in group.Tokens)
			{
				__builder.OpenElement(17, "li");
				__builder.AddAttribute(18, "class", "theme-samples-swatch");
				__builder.AddAttribute(19, "data-swatch");
				__builder.AddAttribute(20, "data-token", token);
				__builder.AddAttribute(21, Scope);
				__builder.OpenElement(22, "span");
				__builder.AddAttribute(23, "class", "theme-samples-colour");
				__builder.AddAttribute(24, "style", Paint(token));
				__builder.AddAttribute(25, Scope);
				__builder.CloseElement();
				__builder.AddMarkupContent(26, "\n                        ");
				__builder.OpenElement(27, "code");
				__builder.AddAttribute(28, "class", "theme-samples-token");
				__builder.AddAttribute(29, Scope);
				__builder.AddContent(30, token);
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.CloseElement();
		}

		var identitiesTitle = Text["ThemeSamples_Identities"].Value;
		__builder.OpenElement(31, "section");
		__builder.AddAttribute(32, "class", "theme-samples-group");
		__builder.AddAttribute(33, "aria-label", identitiesTitle);
		__builder.AddAttribute(34, Scope);
		__builder.OpenElement(35, "h3");
		__builder.AddAttribute(36, "class", "theme-samples-title");
		__builder.AddAttribute(37, Scope);
		__builder.AddContent(38, identitiesTitle);
		__builder.CloseElement();
		__builder.AddMarkupContent(39, "\n        ");
		__builder.OpenElement(40, "ul");
		__builder.AddAttribute(41, "class", "theme-samples-swatches");
		__builder.AddAttribute(42, Scope);
		foreach (var identity in ThemeCatalogue.Identities)
		{
			__builder.OpenElement(43, "li");
			__builder.AddAttribute(44, "class", "theme-samples-swatch");
			__builder.AddAttribute(45, "data-identity", identity);
			__builder.AddAttribute(46, Scope);
			__builder.OpenElement(47, "span");
			__builder.AddAttribute(48, "class", "theme-samples-colour");
			__builder.AddAttribute(49, "style", Gradient(identity));
			__builder.AddAttribute(50, Scope);
			__builder.CloseElement();
			__builder.AddMarkupContent(51, "\n                    ");
			__builder.OpenElement(52, "code");
			__builder.AddAttribute(53, "class", "theme-samples-token");
			__builder.AddAttribute(54, Scope);
			__builder.AddContent(55, identity);
			__builder.CloseElement();
			__builder.CloseElement();
		}
		// The neutral swatch follows the named identities in the same list, using the same
		// gradient rule.
		__builder.OpenElement(56, "li");
		__builder.AddAttribute(57, "class", "theme-samples-swatch");
		__builder.AddAttribute(58, "data-identity", ThemeCatalogue.Neutral);
		__builder.AddAttribute(59, Scope);
		__builder.OpenElement(60, "span");
		__builder.AddAttribute(61, "class", "theme-samples-colour");
		__builder.AddAttribute(62, "style", Gradient(ThemeCatalogue.Neutral));
		__builder.AddAttribute(63, Scope);
		__builder.CloseElement();
		__builder.AddMarkupContent(64, "\n                ");
		__builder.OpenElement(65, "code");
		__builder.AddAttribute(66, "class", "theme-samples-token");
		__builder.AddAttribute(67, Scope);
		__builder.AddContent(68, ThemeCatalogue.Neutral);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(69, "\n\n    ");

		var typeTitle = Text["ThemeSamples_Type"].Value;
		__builder.OpenElement(70, "section");
		__builder.AddAttribute(71, "class", "theme-samples-group");
		__builder.AddAttribute(72, "aria-label", typeTitle);
		__builder.AddAttribute(73, Scope);
		__builder.OpenElement(74, "h3");
		__builder.AddAttribute(75, "class", "theme-samples-title");
		__builder.AddAttribute(76, Scope);
		__builder.AddContent(77, typeTitle);
		__builder.CloseElement();
		__builder.AddMarkupContent(78, "\n        ");
		__builder.OpenElement(79, "ul");
		__builder.AddAttribute(80, "class", "theme-samples-list");
		__builder.AddAttribute(81, Scope);
		foreach (var type in ThemeCatalogue.Type)
		{
			__builder.OpenElement(82, "li");
			__builder.AddAttribute(83, "class", "theme-samples-type");
			__builder.AddAttribute(84, "data-type");
			__builder.AddAttribute(85, "data-token", type);
			__builder.AddAttribute(86, Scope);
			__builder.OpenElement(87, "span");
			__builder.AddAttribute(88, "style", $"font: var({type})");
			__builder.AddAttribute(89, Scope);
			// Every type sample shows the same localized text, so sizes can be compared side by
			// side.
			__builder.AddContent(90, Text["ThemeSamples_TypeSample"].Value);
			__builder.CloseElement();
			__builder.AddMarkupContent(91, "\n                    ");
			__builder.OpenElement(92, "code");
			__builder.AddAttribute(93, "class", "theme-samples-token");
			__builder.AddAttribute(94, Scope);
			__builder.AddContent(95, type);
			__builder.CloseElement();
			__builder.CloseElement();
		}
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(96, "\n\n    ");

		var radiiTitle = Text["ThemeSamples_Radii"].Value;
		__builder.OpenElement(97, "section");
		__builder.AddAttribute(98, "class", "theme-samples-group");
		__builder.AddAttribute(99, "aria-label", radiiTitle);
		__builder.AddAttribute(100, Scope);
		__builder.OpenElement(101, "h3");
		__builder.AddAttribute(102, "class", "theme-samples-title");
		__builder.AddAttribute(103, Scope);
		__builder.AddContent(104, radiiTitle);
		__builder.CloseElement();
		__builder.AddMarkupContent(105, "\n        ");
		__builder.OpenElement(106, "ul");
		__builder.AddAttribute(107, "class", "theme-samples-swatches");
		__builder.AddAttribute(108, Scope);
		foreach (var radius in ThemeCatalogue.Radii)
		{
			__builder.OpenElement(109, "li");
			__builder.AddAttribute(110, "class", "theme-samples-swatch");
			__builder.AddAttribute(111, "data-radius");
			__builder.AddAttribute(112, "data-token", radius);
			__builder.AddAttribute(113, Scope);
			__builder.OpenElement(114, "span");
			__builder.AddAttribute(115, "class", "theme-samples-radius");
			__builder.AddAttribute(116, "style", $"border-radius: var({radius})");
			__builder.AddAttribute(117, Scope);
			__builder.CloseElement();
			__builder.AddMarkupContent(118, "\n                    ");
			__builder.OpenElement(119, "code");
			__builder.AddAttribute(120, "class", "theme-samples-token");
			__builder.AddAttribute(121, Scope);
			__builder.AddContent(122, radius);
			__builder.CloseElement();
			__builder.CloseElement();
		}
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(123, "\n\n    ");

		var shadowsTitle = Text["ThemeSamples_Shadows"].Value;
		__builder.OpenElement(124, "section");
		__builder.AddAttribute(125, "class", "theme-samples-group");
		__builder.AddAttribute(126, "aria-label", shadowsTitle);
		__builder.AddAttribute(127, Scope);
		__builder.OpenElement(128, "h3");
		__builder.AddAttribute(129, "class", "theme-samples-title");
		__builder.AddAttribute(130, Scope);
		__builder.AddContent(131, shadowsTitle);
		__builder.CloseElement();
		__builder.AddMarkupContent(132, "\n        ");
		__builder.OpenElement(133, "ul");
		__builder.AddAttribute(134, "class", "theme-samples-swatches theme-samples-shadows");
		__builder.AddAttribute(135, Scope);
		foreach (var shadow in ThemeCatalogue.Shadows)
		{
			__builder.OpenElement(136, "li");
			__builder.AddAttribute(137, "class", "theme-samples-swatch");
			__builder.AddAttribute(138, "data-shadow");
			__builder.AddAttribute(139, "data-token", shadow);
			__builder.AddAttribute(140, Scope);
			__builder.OpenElement(141, "span");
			__builder.AddAttribute(142, "class", "theme-samples-shadow");
			__builder.AddAttribute(143, "style", $"box-shadow: var({shadow})");
			__builder.AddAttribute(144, Scope);
			__builder.CloseElement();
			__builder.AddMarkupContent(145, "\n                    ");
			__builder.OpenElement(146, "code");
			__builder.AddAttribute(147, "class", "theme-samples-token");
			__builder.AddAttribute(148, Scope);
			__builder.AddContent(149, shadow);
			__builder.CloseElement();
			__builder.CloseElement();
		}
		__builder.CloseElement();
		__builder.CloseElement();

		__builder.CloseElement();
	}
}
