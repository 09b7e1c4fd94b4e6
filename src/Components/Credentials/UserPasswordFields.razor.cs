using System.Globalization;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Credentials;

/// <summary>
/// Renders user/password settings as two <see cref="LabelledInput"/> rows, tagging each input with <c>data-refusal</c> and a localized
/// error when that field was refused.
/// </summary>
public sealed class UserPasswordFields : ComponentBase
{
    // The two inputs grab focus by reference, not by walking markup.
    private TextField? _user;
    private TextField? _password;
    private IReadOnlyCollection<UserPasswordRefusal>? _refusedLaidOut;
    private Dictionary<UserPasswordField, string?> _refusals = new();

    /// <summary>
    /// The base id, giving the inputs <c>{Id}-user</c> and <c>{Id}-password</c>.
    /// </summary>
    [Parameter, EditorRequired] public required string Id { get; set; }

    /// <summary>The settings holding the user name and whether a password is set.</summary>
    [Parameter, EditorRequired] public required UserPasswordSettings Settings { get; set; }

    /// <summary>Fires with the updated settings when either field changes.</summary>
    [Parameter] public EventCallback<UserPasswordSettings> SettingsChanged { get; set; }

    /// <summary>The password in plain text.</summary>
    [Parameter] public string? Password { get; set; }

    /// <summary>Fires with the typed password, or <c>null</c> when it was cleared.</summary>
    [Parameter] public EventCallback<string?> PasswordChanged { get; set; }

    /// <summary>Fires after a change to either field, naming the field that changed.</summary>
    [Parameter] public EventCallback<UserPasswordField> FieldChanged { get; set; }

    /// <summary>The refusals to show; the first refusal per field wins.</summary>
    [Parameter] public IReadOnlyCollection<UserPasswordRefusal> Refused { get; set; } = Array.Empty<UserPasswordRefusal>();

    [Inject] private IStringLocalizer<UserPasswordFields> Localized { get; set; } = default!;

    /// <summary>Focuses the input of the given field, if it has been rendered.</summary>
    public ValueTask FocusAsync(UserPasswordField field) => (field == UserPasswordField.User ? _user : _password)?.FocusAsync() ?? ValueTask.CompletedTask;

    /// <summary>
    /// The localized text is formatted with the longest user name, 255, as argument zero, so a message like "at most {0}
    /// characters" reads "at most 255 characters"; messages without a placeholder ignore it.
    /// </summary>
    private string? ErrorOf(UserPasswordField field) => RefusalOf(field) is { } key ? string.Format(CultureInfo.CurrentCulture, Localized[key].Value, UserPasswordSettings.MaximumUserLength) : null;

    private string? RefusalOf(UserPasswordField field) => _refusals.GetValueOrDefault(field);

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // Refusals are re-laid out only when the host passes a different collection instance;
        // mutating the same collection in place and re-rendering keeps the old messages.
        if (ReferenceEquals(Refused, _refusedLaidOut))
        {
            return;
        }

        _refusedLaidOut = Refused;
        var refusals = new Dictionary<UserPasswordField, string?>();
        foreach (var refusal in Refused)
        {
            // TryAdd keeps the first refusal per field, so a later refusal for the same field
            // never replaces its message.
            refusals.TryAdd(refusal.Field, refusal.Reason switch
            {
                UserPasswordRefusalReason.UserRequired => "UserPasswordFields_UserRequired",
                UserPasswordRefusalReason.UserTooLong => "UserPasswordFields_UserTooLong",
                UserPasswordRefusalReason.PasswordRequired => "UserPasswordFields_PasswordRequired",
                _ => null,
            });
        }

        // The map is swapped whole rather than edited, so a field whose refusal disappeared loses
        // its error on the next render.
        _refusals = refusals;
    }

    private string IdOf(string field) => $"{Id}-{field}";

    private async Task TypeUserAsync(string value)
    {
        // Settings is a record copied with only User replaced; other settings pass through
        // unchanged.
        await SettingsChanged.InvokeAsync(Settings with { User = value });
        await FieldChanged.InvokeAsync(UserPasswordField.User);
    }

    private async Task TypePasswordAsync(string? value)
    {
        // An empty input counts as cleared: "" becomes null, so HasPassword turns false and
        // PasswordChanged reports null rather than an empty string.
        var typed = string.IsNullOrEmpty(value) ? null : value;
        // Settings are reported before the password and before FieldChanged, so a FieldChanged
        // handler sees both earlier callbacks already invoked.
        await SettingsChanged.InvokeAsync(Settings with { HasPassword = typed is not null });
        await PasswordChanged.InvokeAsync(typed);
        await FieldChanged.InvokeAsync(UserPasswordField.Password);
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldGroup>(0);
        // Sequence numbers are fixed literals across both nested fragments so the diff keeps each
        // row's component and its state across renders; renumbering or reusing one would rebuild
        // inputs.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(group =>
        {
            group.OpenComponent<LabelledInput>(2);
            group.AddComponentParameter(3, "Label", Localized["UserPasswordFields_User"].Value);
            group.AddComponentParameter(4, "For", IdOf("user"));
            group.AddAttribute(5, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<TextField>(6);
                row.AddComponentParameter(7, "Id", IdOf("user"));
                row.AddComponentParameter(8, "Label", Localized["UserPasswordFields_User_Name"].Value);
                row.AddComponentParameter(9, "Value", Settings.User);
                row.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeUserAsync));
                row.AddComponentParameter(11, "Spellcheck", false);
                row.AddComponentParameter(12, "Error", ErrorOf(UserPasswordField.User));
                // The attribute carries the resource key itself, not the localized text, and is
                // null when the field has no refusal.
                row.AddComponentParameter(13, "data-refusal", RefusalOf(UserPasswordField.User));
                // The captured reference is what FocusAsync uses; before the first render it is
                // null and focusing does nothing.
                row.AddComponentReferenceCapture(14, value => _user = (TextField)value);
                row.CloseComponent();
            }));
            group.CloseComponent();
            // Whitespace markup between the rows mirrors the spacing of hand-written markup.
            group.AddMarkupContent(15, "\n    ");
            group.OpenComponent<LabelledInput>(16);
            group.AddComponentParameter(17, "Label", Localized["UserPasswordFields_Password"].Value);
            group.AddComponentParameter(18, "For", IdOf("password"));
            group.AddAttribute(19, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<TextField>(20);
                row.AddComponentParameter(21, "Id", IdOf("password"));
                row.AddComponentParameter(22, "Label", Localized["UserPasswordFields_Password_Name"].Value);
                // A null Password is shown as an empty box, matching how clearing the box reports
                // null.
                row.AddComponentParameter(23, "Value", Password ?? string.Empty);
                row.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, TypePasswordAsync));
                row.AddComponentParameter(25, "Type", TextFieldType.Password);
                row.AddComponentParameter(26, "Hint", Localized["UserPasswordFields_SecretHint"].Value);
                row.AddComponentParameter(27, "Error", ErrorOf(UserPasswordField.Password));
                row.AddComponentParameter(28, "data-refusal", RefusalOf(UserPasswordField.Password));
                row.AddComponentReferenceCapture(29, value => _password = (TextField)value);
                row.CloseComponent();
            }));
            group.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
