using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

/// <summary>
/// Looks up confirmation labels in the translations of the app that declares them.
/// </summary>
internal static class ConfirmationLabels
{
    /// <summary>
    /// The confirmation's label in the current culture.
    /// </summary>
    public static string LabelOf(this IStringLocalizerFactory localizers, SkippableConfirmation confirmation)
    {
        // A new localizer is made for every call, from the type that holds the declaring app's
        // translations.
        var text = localizers.Create(confirmation.Labels);

        // A missing translation yields the label's resource name, not an empty string.
        return text[confirmation.Label];
    }

    /// <summary>
    /// The label of the skippable confirmation with the given key, in the current culture, `null`
    /// when none has that key.
    /// </summary>
    public static string? LabelOf(this IStringLocalizerFactory localizers, DesktopConfirmationChoices choices,
        string key)
    {
        foreach (var skippable in choices.Skippable)
        {
            // Ordinal and case-sensitive. With duplicate keys, the first skippable confirmation
            // wins.
            if (string.Equals(skippable.Confirmation.Key, key, StringComparison.Ordinal))
            {
                return LabelOf(localizers, skippable);
            }
        }

        // Null lets the caller choose its own fallback.
        return null;
    }

    /// <summary>
    /// The skippable confirmations with their translated labels and hints, each with whether the
    /// user is asked about it, taken from `asked` where it holds the confirmation's key and from
    /// the stored choices otherwise.
    /// </summary>
    public static IReadOnlyList<ConfirmationChoice> ChoicesOf(this IStringLocalizerFactory localizers,
        DesktopConfirmationChoices choices, IReadOnlyDictionary<string, bool> asked)
    {
        // One localizer per translations type, shared by every confirmation declared with that
        // type.
        var localizersByType = new Dictionary<Type, IStringLocalizer>();

        var list = new List<ConfirmationChoice>(choices.Skippable.Count);

        foreach (var skippable in choices.Skippable)
        {
            if (!localizersByType.TryGetValue(skippable.Labels, out var text))
            {
                text = localizers.Create(skippable.Labels);

                localizersByType[skippable.Labels] = text;
            }

            var confirmation = skippable.Confirmation;

            list.Add(new ConfirmationChoice
            {
                Confirmation = confirmation,
                Label = text[skippable.Label],
                Hint = skippable.Hint is null ? null : text[skippable.Hint],
                Asked = asked.TryGetValue(confirmation.Key, out var pending)
                    ? pending
                    : choices.ShouldAsk(confirmation)
            });
        }

        return list;
    }
}
