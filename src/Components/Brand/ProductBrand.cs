/*
 * Renders a 32-pixel logo, the product name as a heading of the chosen level, and a version hint
 * when Version is given. SetParametersAsync checks HeadingLevel before the base class assigns any
 * parameter, so a level such as 0 or 7 throws and never reaches rendering. BuildRenderTree picks
 * the heading element from the level and leaves writing that element to AddName.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Components.Brand;

/// <summary>Logo, name, and version of the product this app speaks for.</summary>
public sealed class ProductBrand : ComponentBase
{
    [Inject]
    IStringLocalizer<ProductBrand> Text { get; set; } = default!;

    /// <summary>Which heading level names the product.</summary>
    [Parameter]
    public int HeadingLevel { get; set; } = 1;

    /// <summary>The product's name as its own interface spells it.</summary>
    [Parameter, EditorRequired]
    public required string Name { get; set; }

    /// <summary>The image to show.</summary>
    [Parameter, EditorRequired]
    public required string Logo { get; set; }

    /// <summary>The running build. Omit it and no version is shown.</summary>
    [Parameter]
    public string? Version { get; set; }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        // The check runs only when the caller supplies HeadingLevel. When it is omitted, the
        // property keeps its current value, which starts at 1.
        if (parameters.TryGetValue(nameof(HeadingLevel), out int level))
        {
            // A heading level exists only from 1 to 6.
            ArgumentOutOfRangeException.ThrowIfLessThan(level, 1, nameof(HeadingLevel));
            ArgumentOutOfRangeException.ThrowIfGreaterThan(level, 6, nameof(HeadingLevel));
        }

        return base.SetParametersAsync(parameters);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "product-brand");
        builder.OpenElement(2, "img");
        builder.AddAttribute(3, "class", "product-brand-logo");
        builder.AddAttribute(4, "src", Logo);
        builder.AddAttribute(5, "width", "32");
        builder.AddAttribute(6, "height", "32");
        // The value-less alt together with aria-hidden marks the logo as decorative, and the name
        // heading carries the text.
        builder.AddAttribute(7, "alt");
        builder.AddAttribute(8, "aria-hidden", "true");
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "product-brand-text");

        // Each branch reserves three sequence numbers, since AddName uses sequence, sequence + 1
        // and sequence + 2; for level 3 that is 14, 15 and 16. These distinct ranges keep the
        // frames of different heading elements apart. Given the range check, the default branch
        // serves level 1.
        switch (HeadingLevel)
        {
            case 2:
                AddName(builder, 11, "h2");
                break;
            case 3:
                AddName(builder, 14, "h3");
                break;
            case 4:
                AddName(builder, 17, "h4");
                break;
            case 5:
                AddName(builder, 20, "h5");
                break;
            case 6:
                AddName(builder, 23, "h6");
                break;
            default:
                AddName(builder, 26, "h1");
                break;
        }

        string? version = Version;
        if (version is not null)
        {
            builder.OpenComponent<Hint>(29);
            builder.AddComponentParameter(30, "data-version", version);
            // The raw version goes out as data-version and also as the argument of the localized
            // version text.
            builder.AddComponentParameter(31, "Text", Text["ProductBrand_Version", version].Value);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    void AddName(RenderTreeBuilder builder, int sequence, string element)
    {
        builder.OpenElement(sequence, element);
        builder.AddAttribute(sequence + 1, "class", "product-name");
        builder.AddContent(sequence + 2, Name);
        builder.CloseElement();
    }
}
