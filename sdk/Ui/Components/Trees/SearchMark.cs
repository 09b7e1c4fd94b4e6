using System.Globalization;

namespace Jalronor.Sdk.Ui.Components.Trees;

/// <summary>Where a search text was found in a text.</summary>
public sealed record SearchHighlight(int Start, int Length);

/// <summary>The marks one search text leaves in the texts it is looked for in.</summary>
public sealed class SearchMark
{
    private readonly string _search;
    private readonly Dictionary<string, SearchHighlight?> _marks = new(StringComparer.Ordinal);

    private SearchMark(string search) => _search = search;

    /// <summary>Marks <paramref name="search"/> in <paramref name="texts"/>; <c>null</c> for a blank search.</summary>
    public static Task<SearchMark?> OfAsync(string search, IReadOnlyList<string> texts, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(search)) return Task.FromResult<SearchMark?>(null);
        SearchMark mark = new(search.Trim());
        foreach (string text in texts)
        {
            cancellationToken.ThrowIfCancellationRequested();
            mark.MarkOf(text);
        }
        return Task.FromResult<SearchMark?>(mark);
    }

    /// <summary>The part of <paramref name="text"/> the search matches, ignoring case and accents; <c>null</c> where none.</summary>
    public SearchHighlight? MarkOf(string text)
    {
        if (_marks.TryGetValue(text, out SearchHighlight? known)) return known;
        int start = CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, _search,
            CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace, out int length);
        SearchHighlight? mark = start < 0 ? null : new SearchHighlight(start, length);
        _marks[text] = mark;
        return mark;
    }
}
