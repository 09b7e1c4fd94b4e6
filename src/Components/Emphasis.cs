using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components;

/// <summary>
/// Renders a localized sentence with the values of its markers emphasized.
/// </summary>
/// <remarks>
/// Each <c>{0}</c>, <c>{1}</c> marker in the sentence is replaced by the
/// matching argument (<c>{0}</c> for the first), wrapped in
/// <c>&lt;strong&gt;</c>; the rest of the sentence is rendered as text.
/// </remarks>
static class Emphasis
{
    /// <summary>The sentence written by <paramref name="format"/>, its markers standing for <paramref name="arguments"/> rendered as described.</summary>
    public static RenderFragment Of(string format, params IReadOnlyList<string> arguments)
    {
        // The sentence is cut once, when the fragment is made; every render of that fragment
        // reuses the same pieces.
        var stretches = StretchesOf(format, arguments);

        return builder =>
        {
            foreach ((string words, bool stands) in stretches)
            {
                if (stands)
                {
                    // Emphasized and plain pieces use fixed sequence numbers inside the loop, so
                    // each kind diffs against its own kind.
                    builder.OpenElement(1, "strong");
                    builder.AddContent(2, words);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(0, words);
                }
            }
        };
    }

    /// <summary>
    /// The sentence cut at its markers, each piece marked by whether it
    /// stands for an argument. A marker outside the arguments stays as
    /// written.
    /// </summary>
    static List<(string Text, bool Stands)> StretchesOf(
        string format, IReadOnlyList<string> arguments)
    {
        var stretches = new List<(string Text, bool Stands)>();
        int written = 0;

        // A brace with no closing brace after it ends the scan; the rest of the sentence is kept
        // as text.
        for (int at = 0; (at = format.IndexOf('{', at)) >= 0;)
        {
            int close = format.IndexOf('}', at + 1);

            if (close < 0)
            {
                break;
            }

            // Only plain digits are read as an index, so "{ 0}" or "{-1}" stays as written. With
            // two arguments, "{2}" also stays, and scanning resumes after its closing brace.
            if (int.TryParse(
                    format.AsSpan(at + 1, close - at - 1),
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out int index) &&
                index < arguments.Count)
            {
                stretches.Add((format[written..at], false));
                stretches.Add((arguments[index], true));
                written = close + 1;
            }

            at = close + 1;
        }

        // The last plain piece is always added, even when empty, so a sentence with no markers
        // becomes one plain piece.
        stretches.Add((format[written..], false));
        return stretches;
    }
}
