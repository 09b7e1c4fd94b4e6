/*
 * Turns a ConnectionRefusal into the text of an error Banner: a headline reason, an optional
 * detail line, and optional Edit and Retry links. OnParametersSet works out the text once and
 * caches it in fields, and BuildRenderTree only reads those fields. The public static Worded and
 * Reason methods use the same wording, so other callers can get the banner's text without
 * rendering it. ReasonKeyOf picks the localizer key for the headline, and DetailOf picks the
 * second line.
 */
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>A connection's own never-reached refusal, worded in its own words the way a result card's third line is.</summary>
public sealed class ConnectionRefusalBanner : ComponentBase
{
   string _line = string.Empty;
   /// <summary>
   /// The *Worded fields record the inputs the cached text was built from. The _worded flag makes
   /// sure the text is built on the first parameter set even when every input is null.
   /// </summary>
   bool _worded;
   ConnectionRefusal? _refusalWorded;
   string? _titleWorded;
   Func<string, string?>? _otherTextWorded;
   Func<string, string>? _secretNameWorded;
   string? _detail, _lineKey;

   /// <summary>The refusal whose words show, one level down where a second line belongs.</summary>
   [Parameter, EditorRequired]
   public required ConnectionRefusal Refusal { get; set; }

   /// <summary>Carries instead of the refusal's own line, for a screen that wears a word of its own.</summary>
   [Parameter]
   public string? Title { get; set; }

   /// <summary>A code the print worded on its own, asked first when the refusal has no reason of its own.</summary>
   [Parameter]
   public Func<string, string?>? OtherText { get; set; }

   /// <summary>Names a secret the way its dialog does rather than by id, for the missing-secrets refusal the line lists.</summary>
   [Parameter]
   public Func<string, string>? SecretName { get; set; }

   /// <summary>Set and shown, Edit: opens the connection's dialog over whatever it shows.</summary>
   [Parameter]
   public EventCallback OnEdit { get; set; }

   /// <summary>Set and shown, Retry: dials again, from the in-place transfer where it holds one.</summary>
   [Parameter]
   public EventCallback OnRetry { get; set; }

   /// <summary>Closes the banner.</summary>
   [Parameter]
   public EventCallback OnClose { get; set; }

   /// <summary>Lets the banner stand apart from anything bordered around it.</summary>
   [Parameter]
   public bool Inline { get; set; } = true;

   /// <summary>
   /// Every visible string, including link labels and format templates, comes from this localizer.
   /// Its keys are the ConnectionRefusalBanner_* names below.
   /// </summary>
   [Inject]
   IStringLocalizer<ConnectionRefusalBanner> Localized { get; set; } = null!;

   protected override void OnParametersSet()
   {
      // The callbacks are left out of this check because they don't affect wording. Delegates are
      // compared by delegate equality, so a lambda recreated on each parent render rebuilds the
      // text every time.
      if (_worded && Equals(Refusal, _refusalWorded) && Title == _titleWorded && OtherText == _otherTextWorded && SecretName == _secretNameWorded)
         return;

      _worded = true;
      _refusalWorded = Refusal;
      _titleWorded = Title;
      _otherTextWorded = OtherText;
      _secretNameWorded = SecretName;
      // A Title replaces the reason line, and the full reason-plus-detail text then moves into the
      // detail line instead of being lost.
      _line = Title ?? Reason(Localized, Refusal, OtherText);
      _detail = Title is null ? DetailOf(Localized, Refusal, SecretName) : Worded(Localized, Refusal, OtherText, SecretName);
      // The key is exposed as data-message. It is null when a Title is shown or when OtherText
      // supplied the wording, so the attribute then carries no key.
      _lineKey = Title is null ? ReasonKeyOf(Refusal, OtherText) : null;
   }

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "connection-refusal");
      builder.AddAttribute(2, "data-message", _lineKey);
      builder.OpenComponent<Banner>(3);
      builder.AddComponentParameter(4, "Kind", BannerKind.Error);
      builder.AddComponentParameter(5, "Inline", Inline);
      builder.AddComponentParameter(6, "Text", _line);
      builder.AddComponentParameter(7, "Detail", _detail);
      // Passing null rather than an empty fragment when neither callback is set means the Banner
      // gets no actions at all.
      builder.AddComponentParameter(8, "Actions", OnEdit.HasDelegate || OnRetry.HasDelegate ? TheActions : null);
      builder.AddComponentParameter(9, "OnClose", EventCallback.Factory.Create(this, OnClose));
      builder.CloseComponent();
      builder.CloseElement();
   }

   /// <summary>
   /// Sequence numbers start at 10 here, and each link is emitted only when its callback is set.
   /// </summary>
   RenderFragment TheActions => builder =>
   {
      if (OnEdit.HasDelegate)
      {
         builder.OpenComponent<Link>(10);
         builder.AddComponentParameter(11, "data-action", "edit");
         builder.AddComponentParameter(12, "Label", Localized["ConnectionRefusalBanner_Edit"].Value);
         builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create(this, OnEdit));
         builder.CloseComponent();
      }

      if (OnRetry.HasDelegate)
      {
         builder.OpenComponent<Link>(14);
         builder.AddComponentParameter(15, "data-action", "retry");
         builder.AddComponentParameter(16, "Label", Localized["ConnectionRefusalBanner_Retry"].Value);
         builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create(this, OnRetry));
         builder.CloseComponent();
      }
   };

   /// <summary>The refusal's reason and its detail worded as one search text, the two on one line.</summary>
   public static string Worded(IStringLocalizer<ConnectionRefusalBanner> text, ConnectionRefusal refusal, Func<string, string?>? otherText = null, Func<string, string>? secretName = null)
   {
      ArgumentNullException.ThrowIfNull(text);
      ArgumentNullException.ThrowIfNull(refusal);
      var reason = Reason(text, refusal, otherText);
      var detail = DetailOf(text, refusal, secretName);
      // Without a detail the reason stands alone. Otherwise the WithDetail template joins the two,
      // so the same text reads on one line.
      return detail is null ? reason : text["ConnectionRefusalBanner_WithDetail", reason, detail].Value;
   }

   /// <summary>The refusal's reason worded once, the line a header banner wears over a tab.</summary>
   public static string Reason(IStringLocalizer<ConnectionRefusalBanner> text, ConnectionRefusal refusal, Func<string, string?>? otherText = null)
   {
      ArgumentNullException.ThrowIfNull(text);
      ArgumentNullException.ThrowIfNull(refusal);
      var key = ReasonKeyOf(refusal, otherText);
      // A null key means the default arm found OtherText returning text for the code. That
      // delegate is then invoked a second time here to get the string. For SshForwardingDenied the
      // format argument is the refusal's Detail. For example, Detail "db:5432" is paired with the
      // SshForwardingDeniedTo key, while an empty Detail gets the plain key with an empty
      // argument. Every other reason is formatted with Host, or with an empty string when Host is
      // null.
      return key is null ? otherText!(refusal.Code)! : text[key, refusal.Reason is ConnectionRefusalReason.SshForwardingDenied ? refusal.Detail : (refusal.Host ?? string.Empty)].Value;
   }

   /// <summary>
   /// Each listed reason has a fixed key. Only unlisted reasons consult OtherText, and they fall
   /// back to the Other key when there is no code or OtherText returns null.
   /// </summary>
   static string? ReasonKeyOf(ConnectionRefusal refusal, Func<string, string?>? otherText) => refusal.Reason switch
   {
      ConnectionRefusalReason.ConnectionMissing => "ConnectionRefusalBanner_ConnectionMissing",
      ConnectionRefusalReason.SecretsMissing => "ConnectionRefusalBanner_SecretsMissing",
      ConnectionRefusalReason.Unreachable => "ConnectionRefusalBanner_Unreachable",
      ConnectionRefusalReason.TimedOut => "ConnectionRefusalBanner_TimedOut",
      ConnectionRefusalReason.CredentialsRefused => "ConnectionRefusalBanner_CredentialsRefused",
      ConnectionRefusalReason.Denied => "ConnectionRefusalBanner_Denied",
      ConnectionRefusalReason.TlsFailed => "ConnectionRefusalBanner_TlsFailed",
      ConnectionRefusalReason.TlsFileMissing => "ConnectionRefusalBanner_TlsFileMissing",
      ConnectionRefusalReason.CertificateRefused => "ConnectionRefusalBanner_CertificateRefused",
      ConnectionRefusalReason.KerberosUnavailable => "ConnectionRefusalBanner_KerberosUnavailable",
      ConnectionRefusalReason.KerberosRefused => "ConnectionRefusalBanner_KerberosRefused",
      ConnectionRefusalReason.KeytabMissing => "ConnectionRefusalBanner_KeytabMissing",
      ConnectionRefusalReason.AwsCredentialsRefused => "ConnectionRefusalBanner_AwsCredentialsRefused",
      ConnectionRefusalReason.OAuthAbandoned => "ConnectionRefusalBanner_OAuthAbandoned",
      ConnectionRefusalReason.OAuthPortInUse => "ConnectionRefusalBanner_OAuthPortInUse",
      ConnectionRefusalReason.OAuthRefused => "ConnectionRefusalBanner_OAuthRefused",
      ConnectionRefusalReason.TokenEndpointUnreachable => "ConnectionRefusalBanner_TokenEndpointUnreachable",
      ConnectionRefusalReason.SshUnreachable => "ConnectionRefusalBanner_SshUnreachable",
      ConnectionRefusalReason.SshAuthenticationFailed => "ConnectionRefusalBanner_SshAuthenticationFailed",
      ConnectionRefusalReason.SshForwardingDenied => refusal.Detail.Length > 0 ? "ConnectionRefusalBanner_SshForwardingDeniedTo" : "ConnectionRefusalBanner_SshForwardingDenied",
      ConnectionRefusalReason.SshHostUnknown => "ConnectionRefusalBanner_SshHostUnknown",
      ConnectionRefusalReason.SshHostKeyChanged => "ConnectionRefusalBanner_SshHostKeyChanged",
      _ => refusal.Code is not null && otherText?.Invoke(refusal.Code) is not null ? null : "ConnectionRefusalBanner_Other",
   };

   /// <summary>
   /// Arms are tried in order. With missing secrets ["a","b"] and no SecretName, the line becomes
   /// the Missing template over "a, b". An empty list falls through to the Detail arm.
   /// SshForwardingDenied returns null because its Detail already sits in the reason line. For
   /// host-key reasons, a fingerprint wins over Detail, and a missing fingerprint falls through to
   /// Detail if it is non-empty.
   /// </summary>
   static string? DetailOf(IStringLocalizer<ConnectionRefusalBanner> text, ConnectionRefusal refusal, Func<string, string>? secretName) => refusal switch
   {
      { Reason: ConnectionRefusalReason.SecretsMissing, MissingSecrets.Count: > 0 }
         => text["ConnectionRefusalBanner_Missing", string.Join(", ", refusal.MissingSecrets!.Select(secretName ?? (name => name)))].Value,
      { Reason: ConnectionRefusalReason.SshForwardingDenied } => null,
      { Reason: ConnectionRefusalReason.SshHostUnknown or ConnectionRefusalReason.SshHostKeyChanged, Fingerprint: { } fingerprint } => fingerprint,
      { Detail.Length: > 0 } => refusal.Detail,
      _ => null,
   };
}
