namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>Which lines of a text are new against an earlier text.</summary>
public static class ChangedLines
{
    /// <summary>
    /// The numbers (from 1) of the lines of <paramref name="after"/> that are changed or added
    /// against <paramref name="before"/>: every line outside the longest run of lines the two keep in common.
    /// </summary>
    public static IReadOnlyList<int> Between(string before, string after)
    {
        string[] old = before.Split('\n');
        string[] now = after.Split('\n');
        // kept[i, j]: how many lines old[i..] and now[j..] have in common, in order.
        int[,] kept = new int[old.Length + 1, now.Length + 1];
        for (int i = old.Length - 1; i >= 0; i--)
        {
            for (int j = now.Length - 1; j >= 0; j--)
            {
                kept[i, j] = old[i].TrimEnd('\r') == now[j].TrimEnd('\r')
                    ? kept[i + 1, j + 1] + 1
                    : Math.Max(kept[i + 1, j], kept[i, j + 1]);
            }
        }
        List<int> changed = [];
        for (int i = 0, j = 0; j < now.Length;)
        {
            if (i < old.Length && old[i].TrimEnd('\r') == now[j].TrimEnd('\r'))
            {
                i++;
                j++;
            }
            else if (i < old.Length && kept[i + 1, j] >= kept[i, j + 1])
            {
                i++;
            }
            else
            {
                changed.Add(++j);
            }
        }
        return changed;
    }
}
