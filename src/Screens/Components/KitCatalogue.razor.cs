using Jalronor.Sdk.Ui.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Components
{
    /// <summary>
    /// The maintainer's design-system catalogue: the shared palettes
    /// (<see cref="ThemeClasses"/>) at light, dark, light-header, and compact density,
    /// each region drawing the primitive samples, the app's own samples, and the
    /// theme samples under that region's theme classes.
    /// </summary>
    public sealed partial class KitCatalogue
    {
        /// <summary>
        /// Gets or sets the heading above the catalogue (the caller localises it; the
        /// component owns only the generic catalogue strings).
        /// </summary>
        [Parameter, EditorRequired] public required string Title { get; set; }

        /// <summary>
        /// Gets or sets the palette groups (see <see cref="ThemeColourGroup"/>) that pair "in this app" colours
        /// with the shared ones; every region passes them to its theme samples.
        /// </summary>
        [Parameter] public IReadOnlyList<ThemeColourGroup> AppColours { get; set; } = Array.Empty<ThemeColourGroup>();

        /// <summary>
        /// Gets or sets the app's own sample markup, rendered in each region
        /// between the primitive samples and the theme samples.
        /// </summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// Region titles are resource keys looked up here, not display text.
        /// </summary>
        [Inject] private IStringLocalizer<KitCatalogue> Text { get; set; } = default!;

        /// <summary>
        /// The element-id prefix of this catalogue instance: the region headings' ids
        /// and the regions' <c>aria-labelledby</c> targets read from it, so two
        /// catalogues on one page do not clash.
        /// </summary>
        private readonly string _ids = $"kit-catalogue-{Guid.NewGuid():N}";

        /// <summary>
        /// For example, key "dark" gives "kit-catalogue-" followed by 32 hex digits and then
        /// "-dark".
        /// </summary>
        private string IdOf(string key) => _ids + "-" + key;

        /// <summary>
        /// Key becomes data-kit-region and the heading id suffix, so it must be unique. The compact
        /// region keeps the Light appearance and changes only density.
        /// </summary>
        private static IReadOnlyList<Region> Regions { get; } =
        [
            new Region { Key = "light", Title = "KitCatalogue_Light", Classes = ThemeClasses.For(ThemeAppearance.Light, ThemeDensity.Regular) },
            new Region { Key = "dark", Title = "KitCatalogue_Dark", Classes = ThemeClasses.For(ThemeAppearance.Dark, ThemeDensity.Regular) },
            new Region { Key = "light-header", Title = "KitCatalogue_LightHeader", Classes = ThemeClasses.For(ThemeAppearance.LightHeader, ThemeDensity.Regular) },
            new Region { Key = "compact", Title = "KitCatalogue_Compact", Classes = ThemeClasses.For(ThemeAppearance.Light, ThemeDensity.Compact) },
        ];

        /// <summary>
        /// Rows index into Regions, so reordering Regions changes the rows. Each inner list renders
        /// as one row, and a region left out of every row is never drawn.
        /// </summary>
        private static IReadOnlyList<IReadOnlyList<Region>> RegionPairs { get; } =
        [
            [Regions[0], Regions[1]],
            [Regions[2], Regions[3]],
        ];

        /// <summary>
        /// One catalogue region: its key, its title resource key and its theme classes.
        /// </summary>
        private sealed record Region
        {
            public required string Key { get; init; }

            public required string Title { get; init; }

            public required string Classes { get; init; }
        }
    }
}
