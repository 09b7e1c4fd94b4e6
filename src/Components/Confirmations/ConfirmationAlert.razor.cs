using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

/// <summary>
/// Alert dialog asking the user to reaffirm a confirmation before running the action it guards.
/// Where the confirmation may be skipped, the dialog offers a "Do not ask again" option, which is
/// saved before the action runs. A confirmation the user chose not to be asked about runs its
/// action at once, without the dialog showing.
/// </summary>
public sealed class ConfirmationAlert : ComponentBase
{
    // The stored confirmation choices, `null` until they are queried.
    private DesktopConfirmationChoices? _choices;

    // Whether the dialog is shown, false when the user chose not to be asked about this
    // confirmation.
    private bool _asking;

    // Whether this confirmation may be skipped, and so whether the "Do not ask again" option
    // shows.
    private bool _canSkip;

    // True while an answer is being given, so that the buttons can not run the answer twice.
    private bool _answering;

    // The state of the "Do not ask again" option.
    private bool _doNotAskAgain;

    /// <summary>
    /// The confirmation this dialog asks about.
    /// </summary>
    [Parameter, EditorRequired]
    public required DesktopConfirmation Confirmation { get; set; }

    /// <summary>
    /// How the dialog should present itself.
    /// </summary>
    [Parameter]
    public AlertKind Kind { get; set; } = AlertKind.Info;

    /// <summary>
    /// The dialog's heading.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    /// <summary>
    /// The secondary line under the title.
    /// </summary>
    [Parameter]
    public string? Text { get; set; }

    /// <summary>
    /// Extra content shown in the dialog.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Whether the dialog uses the wider variant, which suits longer content.
    /// </summary>
    [Parameter]
    public bool Wide { get; set; }

    /// <summary>
    /// The label of the confirming button.
    /// </summary>
    [Parameter, EditorRequired]
    public required string ConfirmLabel { get; set; }

    /// <summary>
    /// The label of the cancelling button.
    /// </summary>
    [Parameter, EditorRequired]
    public required string CancelLabel { get; set; }

    /// <summary>
    /// The label of an optional alternative button, which is only shown when this is set.
    /// </summary>
    [Parameter]
    public string? AlternativeLabel { get; set; }

    /// <summary>
    /// Raised when the action is confirmed, or at once when the user chose not to be asked about
    /// this confirmation.
    /// </summary>
    [Parameter]
    public EventCallback OnConfirm { get; set; }

    /// <summary>
    /// Raised when the dialog is cancelled, through its button or by closing it.
    /// </summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Raised when the alternative button is pressed.
    /// </summary>
    [Parameter]
    public EventCallback OnAlternative { get; set; }

    /// <summary>
    /// Raised when the dialog's help action is chosen.
    /// </summary>
    [Parameter]
    public EventCallback OnHelp { get; set; }

    /// <summary>
    /// Raised when saving "Do not ask again" failed, carrying the error.
    /// </summary>
    [Parameter]
    public EventCallback<Exception> OnUnsaved { get; set; }

    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    [Inject] private WindowNotificationCentre Notifications { get; set; } = null!;
    [Inject] private SettingsOpening Settings { get; set; } = null!;
    [Inject] private IStringLocalizer<ConfirmationAlert> Localized { get; set; } = null!;

    // Used to find the confirmation's label in the translations of the app that declares it.
    [Inject] private IStringLocalizerFactory Localizers { get; set; } = null!;

    // The "Do not ask again" option, null where the confirmation can not be skipped.
    private AlertCheckbox? DoNotAskAgainOption => !_canSkip ? null : new AlertCheckbox
    {
        Checked = _doNotAskAgain,
        CheckedChanged = EventCallback.Factory.Create<bool>(this, turned => _doNotAskAgain = turned)
    };

    protected override async Task OnInitializedAsync()
    {
        // Until this query completes, _asking is false, so any render before then shows no dialog.
        _choices = await Dispatcher.QueryAsync(new GetConfirmations());

        _canSkip = _choices.CanSkip(Confirmation);
        // Both are set before the first render that can show the dialog, so the "Do not ask again"
        // option is never drawn for a confirmation that can not be skipped.
        _asking = _choices.ShouldAsk(Confirmation);

        // The user chose not to be asked, so the action runs without the dialog showing.
        if (!_asking)
        {
            // Raised during initialization, so a skipped confirmation runs its action without any
            // render of the dialog.
            await OnConfirm.InvokeAsync();
        }
    }

    // "Do not ask again" is saved before the action runs.
    private Task ConfirmAsync() => AnswerAsync(async () =>
    {
        // _canSkip is checked again so that a stray checked state can never save a skip for a
        // confirmation that can not be skipped.
        if (_doNotAskAgain && _canSkip)
        {
            // Saved before the action. An IO or access failure is reported through OnUnsaved and
            // the action still runs. Any other failure propagates, and the action does not run.
            await SkipAsync();
        }

        await OnConfirm.InvokeAsync();
    });

    // The alternative does not save "Do not ask again", and clears the option.
    private Task AlternativeAsync() => AnswerAsync(async () =>
    {
        try
        {
            await OnAlternative.InvokeAsync();
        }
        finally
        {
            // Cleared in finally, so the option is reset even when the alternative throws.
            _doNotAskAgain = false;
        }
    });

    // Guards against a repeated answer, and renders again once the answer is done.
    private async Task AnswerAsync(Func<Task> answer)
    {
        // A second press while an answer is still running is dropped, not queued.
        if (_answering)
        {
            return;
        }

        // Set before the first await, so a render during an unfinished answer shows every button
        // disabled.
        _answering = true;

        try
        {
            await answer();
        }
        finally
        {
            // Cleared in finally so that a failed answer does not leave the dialog locked.
            _answering = false;

            // Renders again so the buttons are enabled and a cleared option shows unchecked.
            StateHasChanged();
        }
    }

    private async Task SkipAsync()
    {
        try
        {
            // Only IO and access failures are caught here; other exceptions reach ConfirmAsync's
            // caller.
            await Dispatcher.SendAsync(new SkipConfirmation(Confirmation));
        }
        catch (Exception refusal) when (refusal is IOException or UnauthorizedAccessException)
        {
            await OnUnsaved.InvokeAsync(refusal);

            // On failure the option stays checked and no notice is shown, so the user can try
            // again.
            return;
        }

        // Cleared only after the skip is saved.
        _doNotAskAgain = false;

        SaySkipped();
    }

    // Tells the user the confirmation is no longer asked about, with a way to open Settings to
    // turn it back on.
    private void SaySkipped()
    {
        // Falls back to the raw confirmation key when the choices are missing or no skippable
        // confirmation has this key.
        var label = _choices is null ? null : Localizers.LabelOf(_choices, Confirmation.Key);

        // The notice key includes the confirmation key, so each confirmation has its own notice
        // key.
        Notifications.Show(new NotificationItem
        {
            Key = $"confirmation-skipped:{Confirmation.Key}",
            Kind = NotificationKind.Info,
            Title = Localized["ConfirmationAlert_Skipped_Title"],
            Text = Localized["ConfirmationAlert_Skipped_Text", label ?? Confirmation.Key],
            Action = new NotificationAction
            {
                Label = Localized["ConfirmationAlert_Skipped_OpenSettings"],
                OnClick = new EventCallback(null, Settings.Open)
            }
        });
    }

    // Ignored while an answer is being given, so that cancelling does not interfere with it.
    private Task CancelAsync() => _answering ? Task.CompletedTask : OnCancel.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders while the choices are loading or when the confirmation is skipped.
        if (_asking)
        {
            builder.OpenComponent<Alert>(0);
            builder.AddComponentParameter(1, "Kind", Kind);
            builder.AddComponentParameter(2, "Title", Title);
            builder.AddComponentParameter(3, "Text", Text);
            builder.AddComponentParameter(4, "Wide", Wide);
            builder.AddComponentParameter(5, "DoNotAskAgain", DoNotAskAgainOption);
            builder.AddComponentParameter(6, "OnHelp", EventCallback.Factory.Create(this, OnHelp));
            // Closing the dialog also goes through CancelAsync, so it is ignored while an answer
            // runs.
            builder.AddComponentParameter(7, "OnCancel", EventCallback.Factory.Create(this, CancelAsync));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, ChildContent)));
            builder.AddAttribute(10, "Buttons", (RenderFragment)(buttons =>
            {
                // A blank or whitespace-only label hides the alternative button.
                if (!string.IsNullOrWhiteSpace(AlternativeLabel))
                {
                    buttons.OpenComponent<Button>(11);
                    buttons.AddComponentParameter(12, "data-action", "alternative");
                    buttons.AddComponentParameter(13, "Label", AlternativeLabel);
                    buttons.AddComponentParameter(14, "Disabled", _answering);
                    buttons.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, AlternativeAsync));
                    buttons.CloseComponent();
                }

                buttons.OpenComponent<Button>(16);
                buttons.AddComponentParameter(17, "data-action", "cancel");
                buttons.AddComponentParameter(18, "Label", CancelLabel);
                buttons.AddComponentParameter(19, "Disabled", _answering);
                buttons.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create(this, CancelAsync));
                buttons.CloseComponent();
                buttons.AddMarkupContent(21, "\n            ");
                buttons.OpenComponent<Button>(22);
                buttons.AddComponentParameter(23, "data-action", "confirm");
                buttons.AddComponentParameter(24, "Label", ConfirmLabel);
                buttons.AddComponentParameter(25, "Variant", ButtonVariant.Primary);
                buttons.AddComponentParameter(26, "Disabled", _answering);
                buttons.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create(this, ConfirmAsync));
                buttons.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
