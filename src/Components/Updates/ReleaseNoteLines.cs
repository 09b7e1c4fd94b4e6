namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

/// <summary>
/// The release notes that get rendered as lines - blank ones dropped, carriage returns too, the rest untouched.
/// </summary>
internal static class ReleaseNoteLines
{
    public static IReadOnlyList<string> Of(string? notes)
    {
        // Null, empty or whitespace-only notes give no lines.
        if (string.IsNullOrWhiteSpace(notes))
            return [];
        var lines = new List<string>();
        foreach (var line in notes.Split('\n'))
        {
            // Only trailing carriage returns are stripped, so CRLF and LF text split alike; other
            // whitespace in a line is kept.
            var wanted = line.TrimEnd('\r');
            if (!string.IsNullOrWhiteSpace(wanted))
                lines.Add(wanted);
        }
        return lines;
    }
}
