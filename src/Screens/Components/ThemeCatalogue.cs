/*
 * Holds the fixed lists of theme token names that the samples screen walks in order: colour
 * groups, type styles, radii, shadows and identity names, plus a map from translucent tokens to
 * the surface each is shown over. Nothing here paints anything. ThemeSamples turns each name into
 * an inline style, so a name with no matching custom property still gets a row or swatch, just
 * without that token's value. Every member is a static get-only value built once when the class is
 * first used, and every render shares them.
 */
namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

// The names of the theme's tokens, grouped for the samples screen; how each
// token is painted is decided by the component that lists them.
internal static class ThemeCatalogue
{
	/// <summary>
	/// The identity name shown after the named identities. ThemeSamples passes it to the same
	/// gradient builder, so it reads --identity-none-from and --identity-none-to. It is also
	/// written as that swatch's data-identity and caption.
	/// </summary>
	public static string Neutral
		=> "none";

	/// <summary>
	/// Groups are shown in this order, and always ahead of any groups the app passes in. Within a
	/// group, the token order is the swatch order. A token that is also a key of LaidOn is painted
	/// over its surface instead of alone. A new translucent token therefore needs an entry there
	/// with exactly the same spelling, because that map compares ordinally.
	/// </summary>
	public static IReadOnlyList<ThemeColourGroup> Colours { get; } =
	[
		new()
		{
			// Title is a resource key, not display text. ThemeSamples looks each key up in its
			// localizer to get the heading, while groups the app supplies show their Title as
			// written. If a key is renamed here, the resource must be renamed to match.
			Title = "ThemeSamples_Colours_Surfaces",
			Tokens =
			[
				"--surface-main",
				"--surface-secondary",
				"--header-surface",
				"--surface-tooltip",
				"--surface-notification",
				"--surface-table",
				"--surface-popup"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Text",
			Tokens =
			[
				"--text-primary",
				"--text-secondary",
				"--text-hint",
				"--text-status-bar",
				"--text-status-bar-hover",
				"--text-status-bar-selected",
				"--text-disabled",
				"--text-on-disabled-button",
				"--text-on-action",
				"--text-on-header"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Action",
			Tokens =
			[
				"--action",
				"--action-hover",
				"--action-pressed",
				"--focus",
				"--link",
				"--link-hover",
				"--link-on-dark"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Lines",
			Tokens =
			[
				"--line",
				"--toolbar-separator",
				"--toolbar-search-separator",
				"--window-edge",
				"--brand-mark-edge"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Controls",
			Tokens =
			[
				"--control-border",
				"--control-border-hover",
				"--control-border-pressed",
				"--control-border-disabled",
				"--control-fill",
				"--control-fill-disabled"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Buttons",
			Tokens =
			[
				"--button-fill-disabled",
				"--button-secondary-fill",
				"--button-secondary-hover-fill",
				"--button-secondary-pressed-fill",
				"--button-secondary-focus-fill",
				"--button-secondary-border",
				"--button-secondary-border-hover",
				"--button-secondary-border-pressed",
				"--button-ghost-hover-fill",
				"--button-ghost-pressed-fill"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Selection",
			Tokens = ["--selection-active", "--selection-inactive", "--text-tree-placeholder"]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Validation",
			Tokens =
			[
				"--error-border",
				"--error-border-focus",
				"--error-text",
				"--error-fill",
				"--error-tooltip-border",
				"--text-on-error-tooltip",
				"--error-mark",
				"--search-invalid-fill",
				"--warning-fill",
				"--warning-border",
				"--warning-text",
				"--warning-icon",
				"--success"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Banners",
			Tokens =
			[
				"--banner-info-fill",
				"--banner-info-border",
				"--banner-error-fill",
				"--banner-error-border",
				"--banner-warning-fill",
				"--banner-warning-border",
				"--banner-success-fill",
				"--banner-success-border",
				"--alert-border",
				"--veil"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Notifications",
			Tokens =
			[
				"--text-on-notification",
				"--notification-button-border",
				"--text-on-notification-button",
				"--notification-hover",
			"--notification-pressed",
				"--link-on-notification",
				"--notification-error-text",
				"--notification-more-fill",
				"--text-on-notification-more"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Popups",
			Tokens =
			[
				"--popup-border",
				"--popup-footer-fill",
				"--text-popup-footer",
				"--completion-match",
				"--search-match",
				"--text-mark-known",
				"--text-mark-known-fill",
				"--text-mark-unknown",
				"--text-mark-unknown-fill",
				"--inline-action-edge",
				"--inline-action-hover"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Tooltips",
			Tokens =
			[
				"--text-on-tooltip",
				"--text-on-tooltip-header",
				"--text-on-help-tooltip",
				"--text-hint-on-tooltip",
				"--tooltip-shortcut"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Bars",
			Tokens =
			[
				"--toolbar-hover",
				"--toolbar-pressed",
				"--toolbar-mark",
				"--inline-selected",
				"--inline-selected-hover",
				"--inline-selected-pressed",
				"--stripe-hover",
				"--stripe-selected",
				"--stripe-selected-hover",
				"--stripe-badge",
				"--status-bar-hover"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Header",
			Tokens = ["--header-hover", "--header-border"]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Tabs",
			Tokens = ["--tab-underline", "--tab-underline-inactive", "--tab-hover"]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Choices",
			Tokens =
			[
				"--segmented-fill",
				"--segmented-selected-fill",
				"--segmented-selected-border",
				"--segmented-focus-border",
				"--segmented-disabled-fill",
				"--radio-fill",
				"--radio-border",
				"--radio-border-hover",
				"--radio-fill-disabled",
				"--radio-border-disabled",
				"--radio-dot",
				"--radio-dot-disabled",
				"--checkbox-fill",
				"--checkbox-border",
				"--checkbox-border-hover",
				"--checkbox-fill-disabled",
				"--checkbox-border-disabled",
				"--checkbox-mark",
				"--checkbox-checked-fill-disabled",
				"--checkbox-mark-disabled",
				"--help-fill"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Progress",
			Tokens =
			[
				"--progress-track",
				"--progress-fill",
				"--progress-fill-warning",
				"--progress-fill-error",
				"--progress-shine",
				"--scrollbar",
				"--scrollbar-hover"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Code",
			Tokens = [
				"--editor-text",
				"--editor-keyword",
				"--editor-string",
				"--editor-number",
				"--editor-comment",
				"--editor-doc-comment",
				"--editor-metadata",
				"--editor-constant",
				"--editor-method",
				"--editor-tag",
				"--editor-link",
				"--editor-todo",
				"--editor-error",
				"--editor-warning",
				"--code-sample-border",
				"--code-sample-text",
				"--code-sample-fill",
				"--code-sample-fill-text"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Editor",
			Tokens =
			[
				"--editor-warning-fill",
				"--editor-tooltip-error-fill",
				"--editor-tooltip-error-border",
				"--editor-tooltip-warning-fill",
				"--editor-tooltip-warning-border",
				"--editor-tooltip-info-fill",
				"--editor-tooltip-info-border",
				"--editor-tooltip-info-hint",
				"--text-inspection-count",
				"--editor-line-number",
				"--editor-caret-line",
				"--editor-caret-line-number",
				"--editor-folded"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Diff",
			Tokens =
			[
				"--diff-added-fill",
				"--diff-added-border",
				"--diff-added-mark",
				"--diff-removed-fill",
				"--diff-removed-border",
				"--diff-removed-mark",
				"--diff-changed-fill",
				"--diff-changed-border",
				"--diff-changed-mark"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Terminal",
			Tokens = [
				"--terminal-background",
				"--terminal-text",
				"--terminal-cursor",
				"--terminal-selection",
				"--terminal-black",
				"--terminal-red",
				"--terminal-green",
				"--terminal-yellow",
				"--terminal-blue",
				"--terminal-magenta",
				"--terminal-cyan",
				"--terminal-white",
				"--terminal-bright-black",
				"--terminal-bright-red",
				"--terminal-bright-green",
				"--terminal-bright-yellow",
				"--terminal-bright-blue",
				"--terminal-bright-magenta",
				"--terminal-bright-cyan",
				"--terminal-bright-white"
			]
		},
		new()
		{
			Title = "ThemeSamples_Colours_Chart",
			Tokens =
			[
				"--chart-series-1",
				"--chart-series-2",
				"--chart-series-3",
				"--chart-series-4",
				"--chart-series-5"
			]
		}
	];

	// The translucent tokens, keyed to the surface they are painted over.
	public static IReadOnlyDictionary<string, string> LaidOn { get; } =
		new Dictionary<string, string>(StringComparer.Ordinal)
		{
			["--header-hover"] = "--header-surface",
			["--notification-hover"] = "--surface-notification",
			["--notification-pressed"] = "--surface-notification",
			["--inline-action-edge"] = "--surface-popup",
			["--inline-action-hover"] = "--surface-popup"
		};

	/// <summary>
	/// Each name is used as the whole value of the CSS font shorthand, so these properties must
	/// hold complete font declarations. Every entry gets the same localized sample sentence, so the
	/// styles can be compared side by side.
	/// </summary>
	public static IReadOnlyList<string> Type { get; } =
	[
		"--type-h1",
		"--type-h2",
		"--type-default",
		"--type-default-semibold",
		"--type-default-underlined",
		"--type-paragraph",
		"--type-medium",
		"--type-medium-semibold",
		"--type-editor",
		"--type-editor-bold",
		"--type-editor-small",
		"--type-editor-small-bold",
		"--type-code-sample",
		"--type-button",
		"--type-hint"
	];

	/// <summary>
	/// Each name becomes the border-radius of an empty box, and the boxes appear in this list's
	/// order.
	/// </summary>
	public static IReadOnlyList<string> Radii { get; } =
	[
		"--radius-2",
		"--radius-progress",
		"--radius-3",
		"--radius-control",
		"--radius-stripe",
		"--radius-focus-ring",
		"--radius-overlay",
		"--radius-brand-mark"
	];

	/// <summary>
	/// Each name is applied as a box-shadow to an empty box, inside a list that carries an extra
	/// shadows class.
	/// </summary>
	public static IReadOnlyList<string> Shadows { get; } =
	[
		"--shadow-popup",
		"--shadow-dialog",
		"--shadow-tooltip",
		"--shadow-window",
		"--shadow-notification",
		"--shadow-button"
	];

	/// <summary>
	/// Each name is spliced into two custom property names that form a diagonal gradient. For
	/// example, amber reads --identity-amber-from and --identity-amber-to. Neutral is not in this
	/// list; it is appended separately after these.
	/// </summary>
	public static IReadOnlyList<string> Identities { get; } =
	[
		"amber",
		"rust",
		"olive",
		"grass",
		"ocean",
		"sky",
		"cobalt",
		"violet",
		"plum"
	];
}
