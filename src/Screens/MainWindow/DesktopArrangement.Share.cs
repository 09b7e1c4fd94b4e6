using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Ui.Components.Shell;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

internal sealed partial class DesktopArrangement
{
    /// <summary>The least share of a pane in a stack, in px.</summary>
    private const int LeastShare = 80;

    /// <summary>
    /// Shares each side's length between its open docked tool windows, where two or more are
    /// stacked: a pane dragged to a fraction of the length keeps that fraction, and the others share
    /// the rest by their <see cref="ToolWindowPosition.Share"/>. Sets the limits of the splitters
    /// between neighbours.
    /// </summary>
    private void Share(
        IReadOnlyDictionary<ToolWindowSide, int> lengths,
        IReadOnlyDictionary<(ToolWindowSide Side, string Column), double> fractions)
    {
        foreach (ToolWindowSide side in (ToolWindowSide[])[ToolWindowSide.Left, ToolWindowSide.Right, ToolWindowSide.Bottom])
        {
            Side at = _sides[IndexOf(side)];
            MainWindowToolWindow[] docked = at.DockedOpen;
            if (docked.Length < 2)
            {
                continue;
            }

            // A stack not measured yet is taken as long as the panes along its axis.
            int length = lengths.TryGetValue(side, out int measured) && measured > 0
                ? measured
                : ToolWindowSizing.IsUnder(side) ? Panes.Width : Panes.Height;
            var shares = new int[docked.Length];
            int rest = length;
            int weights = 0;
            for (int i = 0; i < docked.Length; i++)
            {
                if (fractions.TryGetValue((side, docked[i].Name), out double fraction))
                {
                    shares[i] = (int)Math.Round(fraction * length);
                    rest -= shares[i];
                }
                else
                {
                    weights += int.Max(1, PositionOf(docked[i].Name).Share ?? 1);
                }
            }

            for (int i = 0, left = weights; i < docked.Length; i++)
            {
                if (!fractions.ContainsKey((side, docked[i].Name)))
                {
                    int weight = int.Max(1, PositionOf(docked[i].Name).Share ?? 1);
                    shares[i] = left == weight ? int.Max(0, rest) : int.Max(0, rest) * weight / left;
                    rest -= shares[i];
                    left -= weight;
                }
            }

            var splits = new SplitterLimits[docked.Length - 1];
            for (int i = 0; i < docked.Length; i++)
            {
                shares[i] = int.Max(LeastShare, shares[i]);
                _shares[docked[i].Name] = shares[i];
            }

            for (int i = 0; i < splits.Length; i++)
            {
                int both = shares[i] + shares[i + 1];
                splits[i] = new SplitterLimits { Minimum = LeastShare, Maximum = both - LeastShare, Default = both / 2 };
            }

            at.Shares = shares;
            at.Splits = splits;
        }
    }
}
