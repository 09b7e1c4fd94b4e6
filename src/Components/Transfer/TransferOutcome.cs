using System.Text;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Transfer;

/// <summary>
/// What <see cref="TransferDialog"/> tells its owner once the user is done with it.
/// </summary>
public sealed record TransferOutcome
{
    /// <summary>The file the transfer ends with, or nothing when it ended without one.</summary>
    public string? Path { get; init; }

    /// <summary>The mechanism refused a step before the transfer completed.</summary>
    public bool Stopped { get; init; }

    /// <summary>
    /// The line and reason of each record the mechanism refused, or nothing when it accepted them all.
    /// </summary>
    public IReadOnlyList<TransferRefusal> Refusals { get; init; } = [];

    /// <summary>
    /// <see cref="Refusals"/> in their presentation (see <see cref="TextOf"/>), and an empty string when there are none.
    /// </summary>
    public string RefusalsText { get; init; } = "";

    /// <summary>
    /// <see cref="Refusals"/> in their presentation: one localized line per refusal, the line and the reason it was
    /// refused, joined with newlines.
    /// </summary>
    public static string TextOf(IReadOnlyList<TransferRefusal> refusals, IStringLocalizer<TransferDialog> text)
    {
        ArgumentNullException.ThrowIfNull(refusals);
        ArgumentNullException.ThrowIfNull(text);
        StringBuilder s = new();
        for (int n = 0; n < refusals.Count; n++)
        {
            // The newline goes before every line but the first, so the text ends without one and
            // no refusals give an empty string.
            if (n > 0)
                s.Append('\n');
            // The localizer's format for "TransferDialog_Refusal" gets the record's line as
            // argument 0 and its reason as argument 1.
            s.Append(text["TransferDialog_Refusal", refusals[n].Line, refusals[n].Reason].Value);
        }
        return s.ToString();
    }
}
