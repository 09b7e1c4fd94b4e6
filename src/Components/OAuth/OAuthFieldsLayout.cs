using System;
using System.Collections.Generic;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.OAuth;

/// <summary>
/// Layout helpers for the administrator's OAuth settings fields.
///
/// <para>
/// None of it is validated here. Validation is
/// <see cref="OAuthClientSettings.TryCreate"/>'s alone, and refusals are
/// read back from there, by field.
/// </para>
/// </summary>
internal static class OAuthFieldsLayout
{
    /// <summary>
    /// A set, so each field is shown once even if listed twice.
    /// </summary>
    public static HashSet<OAuthField> Shown(OAuthClientSettings settings) =>
        [.. settings.Fields];

    /// <summary>
    /// The localization key for each refused field. The first refusal of a
    /// field wins. The issuer refusal, when given, fills in the discovery
    /// address field if nothing else refused it.
    /// </summary>
    public static Dictionary<OAuthField, string> Refusals(
        IReadOnlyCollection<OAuthFieldRefusal> refused,
        OAuthFieldRefusalReason? issuerRefused
    )
    {
        Dictionary<OAuthField, string> refusals = [];

        foreach (OAuthFieldRefusal refusal in refused)
        {
            // Only the first keyed refusal of a field is kept; later refusals of that field are
            // ignored.
            if (refusals.ContainsKey(refusal.Field))
            {
                continue;
            }

            // Reasons with no key are skipped without claiming the field, so a later refusal of
            // the same field with a known key can still fill it.
            if (KeyOf(refusal.Reason)
                is { } key)
            {
                refusals[refusal.Field] = key;
            }
        }

        // A refusal already recorded for the discovery address outranks the issuer refusal, which
        // only fills an empty slot.
        if (!refusals.ContainsKey(OAuthField.Issuer)
            && issuerRefused is { } issuerReason
            && KeyOf(issuerReason)
                is { } issuerKey)
        {
            refusals[OAuthField.Issuer] = issuerKey;
        }

        return refusals;
    }

    /// <summary>
    /// Why the discovery address would be refused with discovery switched
    /// on, or <c>null</c> when it would be accepted.
    /// </summary>
    public static OAuthFieldRefusalReason? IssuerRefusal(
        OAuthClientSettings settings
    )
    {
        // The copy forces discovery on so the address is judged as it would be once discovery is
        // switched on; the settings passed in are left as they are, and the built result is
        // dropped.
        OAuthClientSettings.TryCreate(
            settings with
            {
                UsesDiscovery = true,
            },
            out _,
            out IReadOnlyList<OAuthFieldRefusal> refused
        );

        foreach (OAuthFieldRefusal refusal in refused)
        {
            if (refusal.Field == OAuthField.Issuer)
            {
                return refusal.Reason;
            }
        }

        return null;
    }

    /// <summary>
    /// What discovery found, by name, for the administrator to confirm: one
    /// line for each endpoint of <see cref="OAuthEndpoints"/> that is set.
    /// </summary>
    public static string Found(
        OAuthEndpoints endpoints,
        IStringLocalizer<OAuthFields> text
    )
    {
        // Capacity of three matches the three endpoints checked below.
        List<string> lines = new(3);

        foreach ((string name,
                     Uri? uri) in new (string, Uri?)[]
                     {
                         (
                             "OAuthFields_AuthorizationEndpoint",
                             endpoints.AuthorizationEndpoint
                         ),
                         (
                             "OAuthFields_TokenEndpoint",
                             endpoints.TokenEndpoint
                         ),
                         (
                             "OAuthFields_DeviceEndpoint",
                             endpoints.DeviceAuthorizationEndpoint
                         ),
                     })
        {
            // Endpoints that are not set produce no line, so with none set the result is an empty
            // string.
            if (uri is not null)
            {
                // The endpoint's name is translated first and passed into the found line along
                // with the absolute address.
                lines.Add(
                    text[
                            "OAuthFields_Found",
                            text[name].Value,
                            uri.AbsoluteUri]
                        .Value
                );
            }
        }

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Returns null for any reason not listed, including values added to the enum later; callers
    /// then show no message for that refusal.
    /// </summary>
    private static string? KeyOf(OAuthFieldRefusalReason reason) => reason switch
    {
        OAuthFieldRefusalReason.Required =>
            "OAuthFields_Refused_Required",
        OAuthFieldRefusalReason.NotAnAbsoluteHttpAddress =>
            "OAuthFields_Refused_NotAnAddress",
        OAuthFieldRefusalReason.UnsecuredAddressNotOnAllowList =>
            "OAuthFields_Refused_NotSecure",
        OAuthFieldRefusalReason.PortOutOfRange =>
            "OAuthFields_Refused_PortOutOfRange",
        _ => null,
    };

}
