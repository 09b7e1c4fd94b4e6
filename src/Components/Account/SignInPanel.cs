using System;
using System.Threading.Tasks;
using Jalronor.Sdk.Identity.Contracts;
using Jalronor.Sdk.Ui.Components.Brand;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>
///   The sign-in panel. It shows the account mark, a title and instructions, and a banner
///   when the last sign-in was refused or the session ended. Below come the e-mail and
///   password fields and the links to sign up, to recover the password, to go on for
///   non-commercial use and, outside a browser host, to work offline. Submitting, by the
///   button or by Enter, raises <see cref="OnSignIn" /> with the trimmed e-mail and the
///   password. The button is disabled while sending and until both fields are filled.
/// </summary>
public sealed partial class SignInPanel
{
    /// <summary>
    /// A fresh suffix per instance keeps the element ids unique when more than one panel is on the
    /// page, so labels and aria-labelledby point at this panel's own fields.
    /// </summary>
    readonly string _id = $"sign-in-{Guid.NewGuid():N}";
    string _email = string.Empty;
    string _password = string.Empty;

    /// <summary>The name of the product signing in, shown in the title.</summary>
    [Parameter] [EditorRequired] public required string Product { get; set; }

    /// <summary>
    ///   True while the sign-in request is in flight. The submit button is disabled and
    ///   further submissions are ignored.
    /// </summary>
    [Parameter] public bool Sending { get; set; }

    /// <summary>
    ///   Why the last sign-in was refused, or null when it was not. It is shown in an error
    ///   banner above the fields.
    /// </summary>
    [Parameter] public string? Refusal { get; set; }

    /// <summary>
    ///   The message key of <see cref="Refusal" />, exposed on the refusal banner.
    /// </summary>
    [Parameter] public string? RefusalKey { get; set; }

    /// <summary>
    ///   Set when a session has ended. A notice says so unless a refusal is shown.
    /// </summary>
    [Parameter] public bool Ended { get; set; }

    /// <summary>The request a submission has gathered from the fields.</summary>
    [Parameter] public EventCallback<SignInRequest> OnSignIn { get; set; }

    /// <summary>Raised by the external sign-up link.</summary>
    [Parameter] public EventCallback OnSignUp { get; set; }

    /// <summary>Raised by the external password recovery link.</summary>
    [Parameter] public EventCallback OnForgotPassword { get; set; }

    /// <summary>Raised by the link to go on for non-commercial use without an account.</summary>
    [Parameter] public EventCallback OnUseNonCommercial { get; set; }

    /// <summary>
    ///   Raised by the link to work offline. The link is not shown when the host is a browser.
    /// </summary>
    [Parameter] public EventCallback OnActivateOffline { get; set; }

    /// <summary>
    /// When no host kind cascades, the enum's default value decides whether the offline link is
    /// shown.
    /// </summary>
    [CascadingParameter] DesktopHostKind Host { get; set; }

    [Inject] IStringLocalizer<SignInPanel> Text { get; set; } = null!;

    string TitleId
    {
        get => $"{_id}-title";
    }

    string EmailId
    {
        get => $"{_id}-email";
    }

    string PasswordId
    {
        get => $"{_id}-password";
    }

    /// <summary>
    /// The e-mail must hold more than white space, but any password of one character or more
    /// counts, spaces included, because the password is sent untrimmed.
    /// </summary>
    bool Filled
    {
        get => !string.IsNullOrWhiteSpace(_email) && _password.Length > 0;
    }

    Task SubmitAsync() => Sending || !Filled ? Task.CompletedTask : OnSignIn.InvokeAsync(new SignInRequest
    {
        Email = _email.Trim(),
        Password = _password
    });

    /// <summary>
    /// Bound on the whole section, so Enter in either field submits. Any other key does nothing.
    /// </summary>
    Task PressAsync(KeyboardEventArgs key) => key.Key == "Enter" ? SubmitAsync() : Task.CompletedTask;
}
