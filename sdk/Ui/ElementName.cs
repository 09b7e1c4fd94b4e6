using System.Globalization;
using System.Text;

namespace Jalronor.Sdk.Ui;

/// <summary>Turns a key into a fragment that may stand in an element id.</summary>
public static class ElementName
{
    /// <summary>
    /// <paramref name="key"/> with its letters and digits kept and every other character written
    /// as <c>_</c> and its four hex digits, so two keys never give the same fragment.
    /// </summary>
    public static string Of(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        var name = new StringBuilder(key.Length);
        foreach (char c in key)
        {
            if (char.IsAsciiLetterOrDigit(c))
            {
                name.Append(c);
            }
            else
            {
                name.Append('_').Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
            }
        }

        return name.ToString();
    }
}
