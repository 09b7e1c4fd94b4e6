using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>
/// Asks what a connections export carries with it: its names alone, or — <c>CarrySecrets</c> — the
/// passwords and keys stored with each connection too.
/// </summary>
public sealed class ExportConnectionsDialog : ComponentBase
{
    /// <summary>How many connections are being exported.</summary>
    [Parameter, EditorRequired] public required int Count { get; set; }

    /// <summary>
    /// The name of the single connection being exported, or <see langword="null"/> when several are.
    /// Only the title reads it: one connection is named for what it is, and anything else is counted.
    /// </summary>
    [Parameter] public string? Name { get; set; }

    /// <summary>Marks the export as under way: it disables both buttons and the opt-in.</summary>
    [Parameter] public bool Exporting { get; set; }

    /// <summary>Raised when the caller asks to export; the flag is whether secrets travel with the names.</summary>
    [Parameter] public EventCallback<bool> OnExport { get; set; }

    /// <summary>Raised when the dialog is cancelled, by its chooser, the Escape key or Cancel.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Resolved by injection before the first render, which is why the uses below assert it with !.
    /// </summary>
    [Inject] private IStringLocalizer<ExportConnectionsDialog>? Text { get; set; }

    /// <summary>Off because a connection's passwords and keys are what unlocks it.</summary>
    private bool _carrySecrets;

    /// <summary>
    /// A given Name wins even when Count is not 1; without one, a count of 1 gets its own wording
    /// and any other count, 0 included, is passed to the plural text.
    /// </summary>
    private string Title => Name is { } name
        ? Text!["ExportConnections_TitleOfTheOne", name]
        : Count == 1
            ? Text!["ExportConnections_TitleOfOne"]
            : Text!["ExportConnections_TitleOfMany", Count];

    private void Carry(bool carrySecrets)
    {
        // While an export runs the choice is frozen, so the flag handed to OnExport cannot change
        // under it even if a checkbox event still arrives.
        if (!Exporting) _carrySecrets = carrySecrets;
    }

    /// <summary>
    /// The guard repeats the disabled buttons: an Enter key or a late click can still reach here,
    /// and a second OnExport during an export is dropped.
    /// </summary>
    private Task ExportAsync() => Exporting ? Task.CompletedTask : OnExport.InvokeAsync(_carrySecrets);

    /// <summary>
    /// Escape and the dialog's chooser reach this too, not just the disabled button, so a cancel
    /// during an export is ignored here.
    /// </summary>
    private Task CancelAsync() => Exporting ? Task.CompletedTask : OnCancel.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Title);
        builder.AddComponentParameter(2, "OnCancel", EventCallback.Factory.Create(this, CancelAsync));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => {
            content.OpenComponent<Checkbox>(4);
            content.AddComponentParameter(5, "Label", (string)Text!["ExportConnections_CarrySecrets"]);
            content.AddComponentParameter(6, "Hint", (string)Text!["ExportConnections_PlainText"]);
            content.AddComponentParameter(7, "Disabled", Exporting);
            content.AddComponentParameter(8, "Checked", _carrySecrets);
            content.AddComponentParameter(9, "CheckedChanged", EventCallback.Factory.Create<bool>(this, Carry));
            content.CloseComponent();
        }
        ));
        builder.AddAttribute(10, "Buttons", (RenderFragment)(buttons => {
            buttons.OpenComponent<Button>(11);
            buttons.AddComponentParameter(12, "data-action", "cancel");
            buttons.AddComponentParameter(13, "Disabled", Exporting);
            buttons.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, CancelAsync));
            buttons.AddComponentParameter(15, "Label", (string)Text!["ExportConnections_Cancel"]);
            buttons.CloseComponent();
            buttons.AddMarkupContent(16, "\n        ");
            buttons.OpenComponent<Button>(17);
            buttons.AddComponentParameter(18, "data-action", "export");
            buttons.AddComponentParameter(19, "Variant", ButtonVariant.Primary);
            buttons.AddComponentParameter(20, "Disabled", Exporting);
            buttons.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, ExportAsync));
            buttons.AddComponentParameter(22, "Label", (string)Text!["ExportConnections_Export"]);
            buttons.CloseComponent();
        }
        ));
        builder.CloseComponent();
    }
}
