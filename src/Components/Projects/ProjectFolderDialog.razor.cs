using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// <summary>The card's <see cref="NameDialog"/>, taught to refuse a name a
/// project already owns. The index is the one the caller holds, less the folder
/// being renamed, since keeping a name is not a clash.</summary>
public sealed class ProjectFolderDialog : ComponentBase
{
    /// <summary>An index nobody cares about: a dialog used to mint a folder.</summary>
    private static readonly IReadOnlySet<string> NoFolders =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    [Inject] private IStringLocalizer<ProjectFolderDialog> Text { get; set; } = default!;

    /// <summary>Every folder the account already owns, kebab-case, any case.</summary>
    [Parameter] public IReadOnlySet<string> Folders { get; set; } = NoFolders;

    /// <summary>The folder being renamed — the dialog then edits rather than mints,
    /// and keeping it is not a clash with itself.</summary>
    [Parameter] public string? Renaming { get; set; }

    /// <summary>Returned by the service for a folder it will not take.</summary>
    [Parameter] public ProjectOrganizeRefusal? Refusal { get; set; }

    /// <summary>Disables the whole dialog — a filesystem round trip in flight.</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>Take the name as the user wrote it, still untrimmed.</summary>
    [Parameter] public EventCallback<string> OnSubmit { get; set; }

    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>The kebab-case names the <see cref="NameDialog"/> refuses outright.</summary>
    private HashSet<string> _taken = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The last <see cref="Folders"/> and <see cref="Renaming"/> indexed,
    /// so the index is rebuilt only when either changes.</summary>
    private IReadOnlySet<string>? _given;
    private string? _renaming;
    /// <summary>The name last validated was taken; the field is marked with the
    /// refusal then.</summary>
    private bool _refusedAsTaken;

    protected override void OnParametersSet()
    {
        // Skip the rebuild when the caller hands back the same set instance and the same renamed
        // folder. This is reference equality, so a set mutated in place is not reindexed.
        if (ReferenceEquals(Folders, _given) &&
            string.Equals(Renaming, _renaming, StringComparison.Ordinal))
            return;

        _given = Folders;
        _renaming = Renaming;

        // Copy the index rather than remove from the caller's set, so the caller's set keeps the
        // renamed folder. The copy compares case-insensitively whatever comparer the given set
        // uses.
        var others = new HashSet<string>(Folders, StringComparer.OrdinalIgnoreCase);
        // The renamed folder is trimmed before removal, so "my-app " still frees "my-app". A
        // trimmed empty name removes nothing.
        if (Renaming is not null) others.Remove(Renaming.Trim());
        _taken = others;
    }

    private Task<string?> Validate(string written, CancellationToken cancellation)
    {
        // A name the parser refuses reports that reason instead of "taken". The lookup uses the
        // name as the parser normalizes it, the form the folders are kept in.
        var taken = ProjectFolderName.TryParse(written, out var folder, out _) && _taken.Contains(folder.Value);

        // The taken flag feeds the field attributes, which are read at render time. Marking it
        // through InvokeAsync keeps the state change on the renderer's context instead of inside
        // the validation call.
        _ = InvokeAsync(() => MarkTaken(taken));
        // Refused runs again here, so a name that is both malformed and listed gets the parse
        // reason.
        return Task.FromResult(taken ? Text["ProjectFolderDialog_Taken"].Value : Refused(written));
    }

    private void MarkTaken(bool taken)
    {
        // Re-render only when the flag flips, so validating each keystroke does not queue a render
        // every time.
        if (_refusedAsTaken == taken) return;
        _refusedAsTaken = taken;
        StateHasChanged();
    }

    /// <summary>Why <see cref="ProjectFolderName"/> refuses what was written, or
    /// null when it takes it or nothing is written yet.</summary>
    private string? Refused(string written)
    {
        // An empty field yields no message, which leaves the dialog to decide what an empty submit
        // means.
        if (written.Length == 0 ||
            ProjectFolderName.TryParse(written, out _, out Error error)) return null;

        // Any error code other than the two named ones reads as "required". The limit passed to the
        // text is only shown to the user; the parser decides the actual limit.
        return error.Code switch
        {
            ProjectFolderName.TooLong => Text["ProjectFolderDialog_TooLong", ProjectFolderName.Limit].Value,
            ProjectFolderName.HasSlash => Text["ProjectFolderDialog_HasSlash"].Value,
            _ => Text["ProjectFolderDialog_Required"].Value,
        };
    }

    /// <summary>
    /// A refusal from the service maps onto the same texts as local validation. FolderNotEmpty
    /// reads as taken.
    /// </summary>
    private string? RefusalText =>
        Refusal is null
            ? null
            : Refusal.Value switch
            {
                ProjectOrganizeRefusal.NameRequired => Text["ProjectFolderDialog_Required"].Value,
                ProjectOrganizeRefusal.NameTooLong => Text["ProjectFolderDialog_TooLong", ProjectFolderName.Limit].Value,
                ProjectOrganizeRefusal.HasSlash => Text["ProjectFolderDialog_HasSlash"].Value,
                ProjectOrganizeRefusal.FolderNotEmpty => Text["ProjectFolderDialog_Taken"].Value,
                _ => throw new ArgumentOutOfRangeException(
                    nameof(Refusal), Refusal, "The refusal is not one of the name of a folder."),
            };

    /// <summary>
    /// A service refusal wins over the local taken flag. With neither, no attribute is rendered.
    /// </summary>
    private IReadOnlyDictionary<string, object?>? RefusalAttributes =>
        (Refusal ?? (_refusedAsTaken ? ProjectOrganizeRefusal.FolderNotEmpty : null)) is { } refusal
            ? new Dictionary<string, object?> { ["data-refusal"] = refusal.ToString() }
            : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NameDialog>(0);
        builder.AddComponentParameter(1, "Title", Renaming is null
            ? Text["ProjectFolderDialog_NewTitle"].Value
            : Text["ProjectFolderDialog_RenameTitle"].Value);
        builder.AddComponentParameter(2, "Label", Text["ProjectFolderDialog_Name"].Value);
        // A new folder starts with a null value, and a rename starts from the current name.
        builder.AddComponentParameter(3, "Value", Renaming);
        builder.AddComponentParameter(4, "Validate", new Func<string, CancellationToken, Task<string?>>(Validate));
        builder.AddComponentParameter(5, "Busy", Busy);
        builder.AddComponentParameter(6, "Refusal", RefusalText);
        builder.AddComponentParameter(7, "FieldAttributes", RefusalAttributes);
        builder.AddComponentParameter(8, "OnSubmit", OnSubmit);
        builder.AddComponentParameter(9, "OnCancel", OnCancel);
        builder.CloseComponent();
    }
}
