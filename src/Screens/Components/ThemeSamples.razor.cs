/*
 * Renders the theme samples screen: one section per colour group, then fixed sections for
 * identities, type, radii and shadows, with each swatch styled inline from a token name.
 * OnParametersSet builds the colour group list from ThemeCatalogue, whose headings are localized,
 * followed by the app's AppColours, whose titles are used as written. It then marks a pending
 * repaint, which ShouldRender consumes, so after the first renders the component repaints only
 * when a different AppColours list arrives. BuildRenderTree walks the prepared list and then the
 * catalogue's static lists in a fixed order.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

public sealed class ThemeSamples : ComponentBase
{
	/// <summary>
	/// Written onto every element so that the selectors of the component's isolated stylesheet,
	/// which carry this attribute, match them. An element added without it gets none of those
	/// rules.
	/// </summary>
	private const string Scope = "b-vwixsznub0";

	/// <summary>
	/// The AppColours instance that was last turned into _colourGroups. It is compared by
	/// reference, so a list edited in place does not count as new; passing a fresh list is what
	/// triggers a new layout.
	/// </summary>
	private IReadOnlyList<ThemeColourGroup>? _appColoursLaidOut;
	/// <summary>
	/// Set when the groups are rebuilt and cleared by ShouldRender, so it grants one repaint per
	/// rebuild.
	/// </summary>
	private bool _laidOutAgain;
	/// <summary>
	/// Catalogue groups come first, then app groups. Each entry carries the heading to show and
	/// whether it came from the app, which becomes the data-app-colours attribute.
	/// </summary>
	private IReadOnlyList<(ThemeColourGroup Group, string Heading, bool FromApp)> _colourGroups = [];

	[Inject]
	private IStringLocalizer<ThemeSamples> Text { get; set; } = null!;

	/// <summary>
	/// Extra groups shown after the catalogue's. The default is an empty list, so the first
	/// parameter pass still differs from the unset reference and the catalogue groups are laid out.
	/// </summary>
	[Parameter]
	public IReadOnlyList<ThemeColourGroup> AppColours { get; set; } = [];

	// The catalogue's groups take their localized heading; the app's own groups
	// already carry theirs.
	protected override void OnParametersSet()
	{
		// Same list as last time: keep the prepared groups and leave _laidOutAgain as it is, so a
		// parent re-render that passes the same reference causes no repaint. As a result,
		// catalogue headings are looked up again only when the list changes.
		if (ReferenceEquals(AppColours, _appColoursLaidOut))
		{
			return;
		}

		_appColoursLaidOut = AppColours;
		_laidOutAgain = true;

		var groups = new List<(ThemeColourGroup Group, string Heading, bool FromApp)>(ThemeCatalogue.Colours.Count + AppColours.Count);
		foreach (var group in ThemeCatalogue.Colours)
		{
			// Here Title is a localizer key, and Value is the localized text for that key.
			groups.Add((group, Text[group.Title].Value, false));
		}

		foreach (var group in AppColours)
		{
			// App groups are shown under their Title exactly as given, with no lookup.
			groups.Add((group, group.Title, true));
		}

		// The list is assigned whole, so BuildRenderTree never sees one that is only partly built.
		_colourGroups = groups;
	}

	/// <summary>
	/// Returns the pending flag and clears it. The framework does not call this before the very
	/// first render, so the flag set by the first layout is still true then. The next render
	/// request consumes it and repaints once more; after that, repaints happen only after a
	/// rebuild.
	/// </summary>
	protected override bool ShouldRender()
	{
		var repaint = _laidOutAgain;
		_laidOutAgain = false;
		return repaint;
	}

	/// <summary>
	/// Tokens listed in LaidOn are drawn as a one-colour gradient layered over their surface, so
	/// the swatch shows the blend as it appears on that surface. For example, --header-hover gives
	/// background: linear-gradient(var(--header-hover), var(--header-hover)),
	/// var(--header-surface). Any other token, such as --line, gives background-color: var(--line).
	/// </summary>
	private static string Paint(string token)
		=> ThemeCatalogue.LaidOn.TryGetValue(token, out var surface)
			? $"background: linear-gradient(var({token}), var({token})), var({surface})"
			: $"background-color: var({token})";

	/// <summary>
	/// Builds a 135-degree gradient from the identity's from and to properties. For example, ocean
	/// runs from var(--identity-ocean-from) to var(--identity-ocean-to).
	/// </summary>
	private static string Gradient(string identity)
		=> $"background-image: linear-gradient(135deg, var(--identity-{identity}-from), var(--identity-{identity}-to))";

	/// <summary>
	/// Sequence numbers are fixed per call site, and loop bodies repeat theirs for every item, so
	/// the diff matches swatches by position. Inserting a token in the middle of a list updates
	/// each later swatch in place instead of inserting one element.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "theme-samples");
		builder.AddAttribute(2, "data-theme-samples");
		builder.AddAttribute(3, Scope);

		foreach (var (group, heading, fromApp) in _colourGroups)
		{
			builder.OpenElement(4, "section");
			builder.AddAttribute(5, "class", "theme-samples-group");
			builder.AddAttribute(6, "aria-label", heading);
			// The value is a bool: the framework writes the attribute when it is true and leaves
			// it out when it is false, so styles can pick out the app's groups by its presence.
			builder.AddAttribute(7, "data-app-colours", fromApp);
			builder.AddAttribute(8, Scope);
			builder.OpenElement(9, "h3");
			builder.AddAttribute(10, "class", "theme-samples-title");
			builder.AddAttribute(11, Scope);
			builder.AddContent(12, heading);
			builder.CloseElement();
			builder.AddMarkupContent(13, "\n            ");
			builder.OpenElement(14, "ul");
			builder.AddAttribute(15, "class", "theme-samples-swatches");
			builder.AddAttribute(16, Scope);
			foreach (var token in group.Tokens)
			{
				builder.OpenElement(17, "li");
				builder.AddAttribute(18, "class", "theme-samples-swatch");
				builder.AddAttribute(19, "data-swatch");
				builder.AddAttribute(20, "data-token", token);
				builder.AddAttribute(21, Scope);
				builder.OpenElement(22, "span");
				builder.AddAttribute(23, "class", "theme-samples-colour");
				// The inline style comes from Paint. The li's data-token carries the raw name, so
				// a swatch can be found by its token.
				builder.AddAttribute(24, "style", Paint(token));
				builder.AddAttribute(25, Scope);
				builder.CloseElement();
				builder.AddMarkupContent(26, "\n                        ");
				builder.OpenElement(27, "code");
				builder.AddAttribute(28, "class", "theme-samples-token");
				builder.AddAttribute(29, Scope);
				builder.AddContent(30, token);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
		}

		// Headings for the fixed sections are looked up on every render, unlike colour group
		// headings, which are kept in _colourGroups.
		var identitiesTitle = Text["ThemeSamples_Identities"].Value;
		builder.OpenElement(31, "section");
		builder.AddAttribute(32, "class", "theme-samples-group");
		builder.AddAttribute(33, "aria-label", identitiesTitle);
		builder.AddAttribute(34, Scope);
		builder.OpenElement(35, "h3");
		builder.AddAttribute(36, "class", "theme-samples-title");
		builder.AddAttribute(37, Scope);
		builder.AddContent(38, identitiesTitle);
		builder.CloseElement();
		builder.AddMarkupContent(39, "\n        ");
		builder.OpenElement(40, "ul");
		builder.AddAttribute(41, "class", "theme-samples-swatches");
		builder.AddAttribute(42, Scope);
		foreach (var identity in ThemeCatalogue.Identities)
		{
			builder.OpenElement(43, "li");
			builder.AddAttribute(44, "class", "theme-samples-swatch");
			builder.AddAttribute(45, "data-identity", identity);
			builder.AddAttribute(46, Scope);
			builder.OpenElement(47, "span");
			builder.AddAttribute(48, "class", "theme-samples-colour");
			builder.AddAttribute(49, "style", Gradient(identity));
			builder.AddAttribute(50, Scope);
			builder.CloseElement();
			builder.AddMarkupContent(51, "\n                    ");
			builder.OpenElement(52, "code");
			builder.AddAttribute(53, "class", "theme-samples-token");
			builder.AddAttribute(54, Scope);
			builder.AddContent(55, identity);
			builder.CloseElement();
			builder.CloseElement();
		}
		// The neutral swatch is written after the loop, so it always ends the identities list. It
		// goes through Gradient like the others.
		builder.OpenElement(56, "li");
		builder.AddAttribute(57, "class", "theme-samples-swatch");
		builder.AddAttribute(58, "data-identity", ThemeCatalogue.Neutral);
		builder.AddAttribute(59, Scope);
		builder.OpenElement(60, "span");
		builder.AddAttribute(61, "class", "theme-samples-colour");
		builder.AddAttribute(62, "style", Gradient(ThemeCatalogue.Neutral));
		builder.AddAttribute(63, Scope);
		builder.CloseElement();
		builder.AddMarkupContent(64, "\n                ");
		builder.OpenElement(65, "code");
		builder.AddAttribute(66, "class", "theme-samples-token");
		builder.AddAttribute(67, Scope);
		builder.AddContent(68, ThemeCatalogue.Neutral);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(69, "\n\n    ");

		var typeTitle = Text["ThemeSamples_Type"].Value;
		builder.OpenElement(70, "section");
		builder.AddAttribute(71, "class", "theme-samples-group");
		builder.AddAttribute(72, "aria-label", typeTitle);
		builder.AddAttribute(73, Scope);
		builder.OpenElement(74, "h3");
		builder.AddAttribute(75, "class", "theme-samples-title");
		builder.AddAttribute(76, Scope);
		builder.AddContent(77, typeTitle);
		builder.CloseElement();
		builder.AddMarkupContent(78, "\n        ");
		builder.OpenElement(79, "ul");
		builder.AddAttribute(80, "class", "theme-samples-list");
		builder.AddAttribute(81, Scope);
		foreach (var type in ThemeCatalogue.Type)
		{
			builder.OpenElement(82, "li");
			builder.AddAttribute(83, "class", "theme-samples-type");
			builder.AddAttribute(84, "data-type");
			builder.AddAttribute(85, "data-token", type);
			builder.AddAttribute(86, Scope);
			builder.OpenElement(87, "span");
			// The token is the entire font shorthand, so the sample takes all of its font settings
			// from that one property.
			builder.AddAttribute(88, "style", $"font: var({type})");
			builder.AddAttribute(89, Scope);
			// Every type row shows the same localized sentence, looked up once per row.
			builder.AddContent(90, Text["ThemeSamples_TypeSample"].Value);
			builder.CloseElement();
			builder.AddMarkupContent(91, "\n                    ");
			builder.OpenElement(92, "code");
			builder.AddAttribute(93, "class", "theme-samples-token");
			builder.AddAttribute(94, Scope);
			builder.AddContent(95, type);
			builder.CloseElement();
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(96, "\n\n    ");

		var radiiTitle = Text["ThemeSamples_Radii"].Value;
		builder.OpenElement(97, "section");
		builder.AddAttribute(98, "class", "theme-samples-group");
		builder.AddAttribute(99, "aria-label", radiiTitle);
		builder.AddAttribute(100, Scope);
		builder.OpenElement(101, "h3");
		builder.AddAttribute(102, "class", "theme-samples-title");
		builder.AddAttribute(103, Scope);
		builder.AddContent(104, radiiTitle);
		builder.CloseElement();
		builder.AddMarkupContent(105, "\n        ");
		builder.OpenElement(106, "ul");
		builder.AddAttribute(107, "class", "theme-samples-swatches");
		builder.AddAttribute(108, Scope);
		foreach (var radius in ThemeCatalogue.Radii)
		{
			builder.OpenElement(109, "li");
			builder.AddAttribute(110, "class", "theme-samples-swatch");
			builder.AddAttribute(111, "data-radius");
			builder.AddAttribute(112, "data-token", radius);
			builder.AddAttribute(113, Scope);
			builder.OpenElement(114, "span");
			builder.AddAttribute(115, "class", "theme-samples-radius");
			// The radius is applied to an empty box, so only the corner shape differs between
			// samples.
			builder.AddAttribute(116, "style", $"border-radius: var({radius})");
			builder.AddAttribute(117, Scope);
			builder.CloseElement();
			builder.AddMarkupContent(118, "\n                    ");
			builder.OpenElement(119, "code");
			builder.AddAttribute(120, "class", "theme-samples-token");
			builder.AddAttribute(121, Scope);
			builder.AddContent(122, radius);
			builder.CloseElement();
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(123, "\n\n    ");

		var shadowsTitle = Text["ThemeSamples_Shadows"].Value;
		builder.OpenElement(124, "section");
		builder.AddAttribute(125, "class", "theme-samples-group");
		builder.AddAttribute(126, "aria-label", shadowsTitle);
		builder.AddAttribute(127, Scope);
		builder.OpenElement(128, "h3");
		builder.AddAttribute(129, "class", "theme-samples-title");
		builder.AddAttribute(130, Scope);
		builder.AddContent(131, shadowsTitle);
		builder.CloseElement();
		builder.AddMarkupContent(132, "\n        ");
		builder.OpenElement(133, "ul");
		// This is the only list that gets a second class, so it can be styled apart from the other
		// swatch lists.
		builder.AddAttribute(134, "class", "theme-samples-swatches theme-samples-shadows");
		builder.AddAttribute(135, Scope);
		foreach (var shadow in ThemeCatalogue.Shadows)
		{
			builder.OpenElement(136, "li");
			builder.AddAttribute(137, "class", "theme-samples-swatch");
			builder.AddAttribute(138, "data-shadow");
			builder.AddAttribute(139, "data-token", shadow);
			builder.AddAttribute(140, Scope);
			builder.OpenElement(141, "span");
			builder.AddAttribute(142, "class", "theme-samples-shadow");
			builder.AddAttribute(143, "style", $"box-shadow: var({shadow})");
			builder.AddAttribute(144, Scope);
			builder.CloseElement();
			builder.AddMarkupContent(145, "\n                    ");
			builder.OpenElement(146, "code");
			builder.AddAttribute(147, "class", "theme-samples-token");
			builder.AddAttribute(148, Scope);
			builder.AddContent(149, shadow);
			builder.CloseElement();
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();

		// Closes the outer div opened at the start; each section above closes its own elements
		// first.
		builder.CloseElement();
	}
}
