/*
 * A SpacedSave runs its first save at once and gathers later asks. A flush waits for the save
 * still running, then saves once more for the gathered asks. After disposal, asks no longer save.
 */
using Jalronor.Sdk.Ui;

namespace Jalronor.Sdk.Desktop.Ui.Tests.MainWindow;

public sealed class SpacedSaveTests
{
    [Fact]
    public async Task Saves_at_once_then_gathers_the_asks_until_a_flush_which_waits_for_the_save_on_its_way()
    {
        var held = new TaskCompletionSource();
        int saves = 0;
        // The hour-long spacing keeps any timed save out of the test, and the work runner runs the
        // work inline. Each save then blocks on held until the test releases it.
        var save = new SpacedSave(TimeProvider.System, TimeSpan.FromHours(1), work => work(), async _ =>
        {
            saves++;
            await held.Task;
        });

        // The first ask starts the save, which stays blocked, so its task is held and awaited
        // later.
        Task first = save.AskAsync(CancellationToken.None);
        await save.AskAsync(CancellationToken.None);
        // Both later asks complete without starting a save, as the count of 1 below shows.
        await save.AskAsync(CancellationToken.None);
        Task flushed = save.FlushAsync();
        Assert.Equal(1, saves);
        // The flush cannot finish while the first save is still held.
        Assert.False(flushed.IsCompleted);

        held.SetResult();
        await flushed;
        await first;
        // Releasing the first save lets the flush run a single save that covers the two gathered
        // asks.
        Assert.Equal(2, saves);

        await save.DisposeAsync();
        await save.AskAsync(CancellationToken.None);
        Assert.Equal(2, saves);
    }
}
