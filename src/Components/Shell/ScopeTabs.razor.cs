#nullable disable warnings
using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Components.Shell;

/// <summary>Either scope's work items in the editor's tab strip, through <see cref="EditorTabs"/>.</summary>
public sealed class ScopeTabs : ComponentBase
{
    /// <summary>Every open work item in the strip, in their strip order.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<IOpenScope> Scopes { get; set; }

    /// <summary>
    /// The <see cref="IOpenScope.Key"/> of the <see cref="Scopes"/> item whose editor is on screen;
    /// <see cref="CurrentChanged"/> reports another being selected.
    /// </summary>
    [Parameter]
    public string Current { get; set; }

    /// <summary>What the strip's tablist is labelled by.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>Names the page each item's tab controls, by its key, or nothing.</summary>
    [Parameter]
    public Func<string, string> PanelOf { get; set; }

    [Parameter]
    public EventCallback<string> CurrentChanged { get; set; }

    [Parameter]
    public EventCallback<string> OnClose { get; set; }

    [Parameter]
    public EventCallback<string> OnCloseOthers { get; set; }

    [Parameter]
    public EventCallback<string> OnCloseToTheRight { get; set; }

    [Parameter]
    public EventCallback<string> OnCloseAll { get; set; }

    EditorTabItem[] _items = [];

    /// <summary>
    /// The tab items are rebuilt whenever parameters are set, so a changed scope's name, square or
    /// detail shows at the next render.
    /// </summary>
    protected override void OnParametersSet()
    {
        EditorTabItem[] items = new EditorTabItem[Scopes.Count];
        for (int n = 0; n < items.Length; n++)
        {
            IOpenScope scope = Scopes[n];
            items[n] = new EditorTabItem
            {
                Key = scope.Key,
                Label = scope.Name,
                Before = SquareOf(scope),
                // The full name, with the detail on a line under it where the scope brings one.
                Title = TitleOf(scope),
                // The page this item's tab controls, where the owner names one.
                Controls = PanelOf?.Invoke(scope.Key),
            };
        }

        _items = items;
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff across renders; they must stay
    /// constant per call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditorTabs>(0);
        builder.AddComponentParameter(1, "Label", Label);
        builder.AddComponentParameter(2, "Tabs", _items);
        // Selection is owned by the caller: the strip shows Current and reports changes through
        // CurrentChanged without storing its own choice.
        builder.AddComponentParameter(3, "Selected", Current);
        // A middle click on a tab closes it through OnClose, like its close button.
        builder.AddComponentParameter(4, "CloseOnMiddleButton", true);
        builder.AddComponentParameter(5, "SelectedChanged", CurrentChanged);
        builder.AddComponentParameter(6, "OnClose", OnClose);
        builder.AddComponentParameter(7, "OnCloseOthers", OnCloseOthers);
        builder.AddComponentParameter(8, "OnCloseToTheRight", OnCloseToTheRight);
        builder.AddComponentParameter(9, "OnCloseAll", OnCloseAll);
        builder.CloseComponent();
    }

    /// <summary>
    /// A tab's title: its name alone where it brings no detail, and the name with the detail a line under it where the
    /// scope does.
    /// </summary>
    static string TitleOf(IOpenScope scope) =>
        string.IsNullOrWhiteSpace(scope.Detail) ? scope.Name : scope.Name + "\n" + scope.Detail;

    /// <summary>
    /// The square's sequence numbers start at 10 in their own fragment, apart from the tab strip's;
    /// they only need to be stable within it.
    /// </summary>
    static RenderFragment SquareOf(IOpenScope scope) => builder =>
    {
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "scope-tabs-square");
        builder.OpenComponent<ProjectIcon>(12);
        builder.AddComponentParameter(13, "Initials", scope.Initials);
        // The scope's identity colour is converted to the form ProjectIcon takes.
        builder.AddComponentParameter(14, "Color", IdentityColors.ToProjectColor(scope.Color));
        builder.CloseComponent();
        builder.CloseElement();
    };
}
