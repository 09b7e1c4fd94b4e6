using Jalronor.Sdk.Desktop.Projects.Exchange;
using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>Asks what each importable connection should mean once it is in the tree.</summary>
public sealed class ImportConnectionsDialog : ComponentBase
{
    /// <summary>
    /// The height of a row — it is its <c>--row-height</c> in <c>ImportConnectionsDialog.razor.css</c>, and
    /// virtualization spaces out every row by this much without measuring one.
    /// </summary>
    internal const float RowHeight = 56f;

    /// <summary>How many off-screen rows virtualization keeps drawn.</summary>
    internal const int Margin = 10;

    /// <summary>The connections found in the file, in the order the file lists them.</summary>
    [Parameter, EditorRequired] public required IReadOnlyList<ImportCandidate> Candidates { get; set; }

    /// <summary>Names the connection secrets a candidate lost for want of some — its file kept no copy of them.</summary>
    [Parameter, EditorRequired] public required Func<IReadOnlyList<string>, IReadOnlyList<string>> SecretLabels { get; set; }

    /// <summary>Words a warning the importer reported of its own accord.</summary>
    [Parameter, EditorRequired] public required Func<ImportWarning, string> WarningText { get; set; }

    /// <summary>Turns the actions off while the chosen connections are put in the tree.</summary>
    [Parameter] public bool Importing { get; set; }

    /// <summary>Raised when the chosen connections are put in the tree, in the order they are listed.</summary>
    [Parameter] public EventCallback<IReadOnlyList<ImportCandidate>> OnImport { get; set; }

    /// <summary>Raised when the dialog is cancelled, by its chooser, the Escape key or Cancel.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    [Inject] private IStringLocalizer<ImportConnectionsDialog>? Text { get; set; }

    /// <summary>The positions, 0-based, the virtualized list walks; each is a candidate's place in <see cref="Candidates"/>.</summary>
    private int[] _places = [];

    /// <summary>The candidates left out, their <see cref="ImportCandidate.Index"/>es; none by default.</summary>
    private readonly HashSet<int> _left = [];

    /// <summary>
    /// The candidates the positions were laid out for, so that a re-render with the same list does not lay
    /// them out again.
    /// </summary>
    private IReadOnlyList<ImportCandidate>? _placed;

    /// <summary>Out of how many the chosen are, for the footer's Import.</summary>
    private int ChosenCount => Candidates.Count - _left.Count;

    protected override void OnParametersSet()
    {
        // Only a new list instance resets the positions; a list changed in place keeps the old
        // ones and can leave Virtualize with too few or too many rows.
        if (ReferenceEquals(Candidates, _placed)) return;

        _placed = Candidates;
        // Positions are 0..Count-1, e.g. three candidates give [0, 1, 2]; the left-out set is
        // keyed on Index instead, so it survives this reset for the candidates still listed.
        _left.IntersectWith(Candidates.Select(candidate => candidate.Index));
        _places = new int[Candidates.Count];
        for (int i = 0; i < _places.Length; i++) _places[i] = i;
    }

    /// <summary>
    /// Lays the row at <paramref name="at"/> out behind its own component, keyed on its candidate's index.
    /// </summary>
    private RenderFragment RowOf(int at) => builder =>
    {
        // at comes from _places, so it is a position in Candidates, not the candidate's Index.
        var candidate = Candidates[at];

        builder.OpenComponent<ImportConnectionsRow>(0);
        // Keyed on Index rather than position so a row's component, and its remembered state,
        // follows its candidate when rows scroll in and out.
        builder.SetKey(candidate.Index);
        builder.AddComponentParameter(1, "Owner", this);
        builder.AddComponentParameter(2, "Candidate", candidate);
        builder.AddComponentParameter(3, "Chosen", IsChosen(candidate));
        builder.AddComponentParameter(4, "Importing", Importing);
        builder.CloseComponent();
    };

    /// <summary>Whether a candidate is to be imported; every one is until it is left out.</summary>
    private bool IsChosen(ImportCandidate candidate) => !_left.Contains(candidate.Index);

    private void Choose(ImportCandidate candidate, bool chosen)
    {
        // Choices are frozen during an import so the list handed to OnImport matches what was on
        // screen.
        if (Importing) return;

        // Chosen means absent from the left-out set, so removing or adding twice is harmless.
        if (chosen) _left.Remove(candidate.Index);
        else _left.Add(candidate.Index);
    }

    private List<ImportCandidate> Chosen()
    {
        var chosen = new List<ImportCandidate>(ChosenCount);
        // Walking Candidates keeps the file's order for OnImport; e.g. 5 candidates with 2 left
        // out yield 3, capacity sized exactly.
        foreach (var candidate in Candidates) if (IsChosen(candidate)) chosen.Add(candidate);
        return chosen;
    }

    private string SummaryOf(ImportCandidate candidate) => candidate.Folder is { } folder
        ? Text!["ImportConnections_SummaryInFolder", folder, candidate.Summary]
        : candidate.Summary;

    /// <summary>
    /// Nothing is sent when every candidate is left out or the list is empty, matching the disabled
    /// Import button.
    /// </summary>
    private Task ImportAsync() => Importing || ChosenCount == 0 ? Task.CompletedTask : OnImport.InvokeAsync(Chosen());

    private Task CancelAsync() => Importing ? Task.CompletedTask : OnCancel.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", (string)Text!["ImportConnections_Title"]);
        builder.AddComponentParameter(2, "OnCancel", EventCallback.Factory.Create(this, CancelAsync));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => {
            // An empty file shows a banner instead of the list; Import stays disabled because
            // ChosenCount is then 0.
            if (Candidates.Count == 0)
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "import-connections-empty");
                content.AddAttribute(6, "data-message", "ImportConnections_Empty");
                content.AddAttribute(7, "b-orzr85m9yf");
                content.OpenComponent<Banner>(8);
                content.AddComponentParameter(9, "Kind", BannerKind.Info);
                content.AddComponentParameter(10, "Inline", true);
                content.AddComponentParameter(11, "Text", (string)Text!["ImportConnections_Empty"]);
                content.CloseComponent();
                content.CloseElement();
            }
            else
            {
                content.OpenElement(12, "ul");
                content.AddAttribute(13, "class", "import-connections");
                content.AddAttribute(14, "aria-label", (string)Text!["ImportConnections_List"]);
                content.AddAttribute(15, "b-orzr85m9yf");
                content.OpenComponent<Virtualize<int>>(16);
                // Virtualize walks plain positions; each row is looked up again by RowOf, so the
                // spacing relies on every row being exactly RowHeight high.
                content.AddComponentParameter(17, "Items", _places);
                content.AddComponentParameter(18, "ItemSize", RowHeight);
                content.AddComponentParameter(19, "OverscanCount", Margin);
                // The spacers are li elements so the ul holds only list items.
                content.AddComponentParameter(20, "SpacerElement", "li");
                content.AddComponentParameter(21, "ItemContent", (RenderFragment<int>)RowOf);
                content.CloseComponent();
                content.CloseElement();
            }
        }
        ));
        builder.AddAttribute(22, "Buttons", (RenderFragment)(buttons => {
            buttons.OpenComponent<Button>(23);
            buttons.AddComponentParameter(24, "data-action", "cancel");
            buttons.AddComponentParameter(25, "Disabled", Importing);
            buttons.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, CancelAsync));
            buttons.AddComponentParameter(27, "Label", (string)Text!["ImportConnections_Cancel"]);
            buttons.CloseComponent();
            buttons.AddMarkupContent(28, "\n        ");
            buttons.OpenComponent<Button>(29);
            buttons.AddComponentParameter(30, "data-action", "import");
            buttons.AddComponentParameter(31, "data-count", ChosenCount);
            buttons.AddComponentParameter(32, "Variant", ButtonVariant.Primary);
            buttons.AddComponentParameter(33, "Disabled", Importing || ChosenCount == 0);
            buttons.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create(this, ImportAsync));
            // The button counts the chosen, not all candidates, e.g. "Import 3" when 2 of 5 are
            // left out.
            buttons.AddComponentParameter(35, "Label", (string)Text!["ImportConnections_Import", ChosenCount]);
            buttons.CloseComponent();
        }
        ));
        builder.CloseComponent();
    }

    /// <summary>
    /// A row as it is laid out; <see cref="ImportConnectionsRow"/> draws it again only when something about it
    /// has changed, since the virtualized list hands every visible row a fresh fragment of its own on each flush.
    /// </summary>
    internal RenderFragment Drawing(ImportCandidate candidate, bool chosen) => builder => {
        builder.OpenElement(36, "li");
        builder.AddAttribute(37, "class", "import-connections-row");
        builder.AddAttribute(38, "b-orzr85m9yf");
        builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "import-connections-box");
            builder.AddAttribute(41, "b-orzr85m9yf");
        builder.OpenComponent<Checkbox>(42);
        builder.AddComponentParameter(43, "Label", candidate.Name);
            builder.AddComponentParameter(44, "LabelHidden", true);
            builder.AddComponentParameter(45, "Disabled", Importing);
            builder.AddComponentParameter(46, "Checked", chosen);
            // The handler captures this candidate, so a click changes only its own Index in the
            // left-out set.
            builder.AddComponentParameter(47, "CheckedChanged", EventCallback.Factory.Create<bool>(this, turned => Choose(candidate, turned)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(48, "\n        ");
        builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "import-connections-line");
            // A null value leaves the attribute off entirely for candidates outside a folder.
            builder.AddAttribute(51, "data-detail", candidate.Folder == null ? null : "ImportConnections_SummaryInFolder");
            // Clicking the line flips the choice by reading the current state at click time rather
            // than the chosen value the row was drawn with.
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(candidate, !IsChosen(candidate))));
            builder.AddAttribute(53, "b-orzr85m9yf");
        builder.OpenComponent<ProjectCell>(54);
        builder.AddComponentParameter(55, "Initials", candidate.Initials);
            builder.AddComponentParameter(56, "Color", IdentityColors.ToProjectColor(candidate.Color));
            builder.AddComponentParameter(57, "Name", candidate.Name);
            builder.AddComponentParameter(58, "Detail", SummaryOf(candidate));
            builder.AddComponentParameter(59, "Tunneled", candidate.Tunneled);
            builder.AddComponentParameter(60, "Favorite", candidate.Favorite);
            builder.AddComponentParameter(61, "MissingSecrets", SecretLabels(candidate.MissingSecrets));
            builder.AddAttribute(62, "LeadingHints", (RenderFragment)(hints => {
                // Only one rename hint shows; any other NameTakenBy value draws none.
                switch (candidate.NameTakenBy)
                {
                    case ImportNameTaken.Here:
                        hints.OpenComponent<Hint>(63);
                        hints.AddComponentParameter(64, "data-message", "ImportConnections_Renamed");
                        hints.AddComponentParameter(65, "Text", (string)Text!["ImportConnections_Renamed", candidate.NameInFile]);
                        hints.CloseComponent();
                        break;
                    case ImportNameTaken.InFile:
                        hints.OpenComponent<Hint>(66);
                        hints.AddComponentParameter(67, "data-message", "ImportConnections_RenamedInFile");
                        hints.AddComponentParameter(68, "Text", (string)Text!["ImportConnections_RenamedInFile", candidate.NameInFile]);
                        hints.CloseComponent();
                        break;
                }
            }
            ));
            builder.AddAttribute(69, "ChildContent", (RenderFragment)(content => {
                if (candidate.NewFolder)
                {
                    content.OpenComponent<Hint>(70);
                    content.AddComponentParameter(71, "data-message", "ImportConnections_NewFolder");
                    // A new folder implies a folder name, which the ! asserts.
                    content.AddComponentParameter(72, "Text", (string)Text!["ImportConnections_NewFolder", candidate.Folder!]);
                    content.CloseComponent();
                }

                foreach (string path in candidate.MissingFiles)
                {
                    content.OpenComponent<Hint>(73);
                    content.AddComponentParameter(74, "data-message", "ImportConnections_FileMissing");
                    content.AddComponentParameter(75, "Text", (string)Text!["ImportConnections_FileMissing", path]);
                    content.CloseComponent();
                }

                foreach (var warning in candidate.Warnings)
                {
                    content.OpenComponent<Hint>(76);
                    // Importer warnings carry no data-message since their text comes from the
                    // caller.
                    content.AddComponentParameter(77, "Text", WarningText(warning));
                    content.CloseComponent();
                }
            }
            ));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    };
}

/// <summary>One row of the import's virtualized list, kept off the frame unless something about it changed.</summary>
internal sealed class ImportConnectionsRow : ComponentBase
{
    /// <summary>Whether it has rendered once; until it has, it must.</summary>
    private bool _drawn;

#pragma warning disable BL0006
    /// <summary>
    /// The row reads its owner's Drawing, so passing the owner as a parameter is deliberate and the
    /// analyzer warning about it is silenced.
    /// </summary>
    [Parameter, EditorRequired] public required ImportConnectionsDialog Owner { get; set; }
#pragma warning restore BL0006
    [Parameter, EditorRequired] public required ImportCandidate Candidate { get; set; }
    [Parameter] public bool Chosen { get; set; }
    [Parameter] public bool Importing { get; set; }

    private ImportCandidate? _candidate;
    private bool _chosen, _importing, _changed;

    protected override void OnParametersSet()
    {
        // The virtualized list hands every visible row a fresh fragment on each flush, and the owner
        // re-renders on every state change besides.
        _changed = !_drawn || !Candidate.Equals(_candidate) || Chosen != _chosen || Importing != _importing;
        _drawn = true;
        _candidate = Candidate;
        _chosen = Chosen;
        _importing = Importing;
    }

    /// <summary>
    /// Skipping renders is why the drawing must depend only on the compared values: a change
    /// elsewhere in Owner, such as to SecretLabels, will not show until one of them changes.
    /// </summary>
    protected override bool ShouldRender() => _changed;

    /// <summary>
    /// The fragment is built by the owner so its markup and handlers stay in one place; Chosen is
    /// the value compared above, not a fresh lookup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, Owner.Drawing(Candidate, Chosen));
}
