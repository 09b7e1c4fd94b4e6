/*
 * Checks how the tool-window arrangement behaves on one side of the window. Each call answers the
 * arrangement used by the next step. Opening a docked window closes the other windows on its side
 * unless they are split with it. A name that was never placed reads as closed. A floating window's
 * bounds are pushed inside the given area.
 */
using Jalronor.Sdk.Desktop.Layout;

namespace Jalronor.Sdk.Desktop.Ui.Tests.MainWindow;

public sealed class WindowArrangementTests
{
    [Fact]
    public void A_docked_window_opened_hides_the_others_on_its_side_but_those_tiled_with_it()
    {
        WindowArrangement arrangement = WindowArrangement.Empty
            .MovedTo("files", ToolWindowSide.Left, 0).Opened("files")
            .MovedTo("outline", ToolWindowSide.Left, 1).Opened("outline");
        // Opening "outline" on the left closed "files", which had been opened first on the same
        // side.
        Assert.False(arrangement.PositionOf("files").IsOpen);
        Assert.False(arrangement.PositionOf("never named").IsOpen);

        // The split reopens both windows and gives "files" a Share.
        arrangement = arrangement.SplitWith("files", "outline").MovedTo("search", ToolWindowSide.Left, 2);
        Assert.True(arrangement.PositionOf("files").IsOpen && arrangement.PositionOf("outline").IsOpen);
        Assert.NotNull(arrangement.PositionOf("files").Share);

        arrangement = arrangement.Opened("search");
        // Opening "search" on the left closes both split windows at once.
        Assert.False(arrangement.PositionOf("files").IsOpen || arrangement.PositionOf("outline").IsOpen);

        arrangement = arrangement.FloatingAt("files", new ToolWindowBounds { X = 900, Y = -20, Width = 400, Height = 300 }, 1000, 600);
        // The area is 1000 by 600: X 900 plus width 400 would reach 1300, so X becomes 1000 - 400
        // = 600, and Y -20 is raised to 0.
        Assert.Equal(new ToolWindowBounds { X = 600, Y = 0, Width = 400, Height = 300 }, arrangement.PositionOf("files").Bounds);
        Assert.True(arrangement.PositionOf("search").IsOpen);
    }
}
