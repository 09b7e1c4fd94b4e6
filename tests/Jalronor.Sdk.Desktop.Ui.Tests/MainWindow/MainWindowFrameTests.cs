/*
 * Renders MainWindowFrame with two tool windows and drives its stripe buttons, context menus,
 * header and keyboard. It checks how windows open, move between sides, split, maximize, float and
 * hide, and that each scope's arrangement is saved and read back through the dispatcher. The
 * constructor registers HeldReads as the handler for GetWindowArrangement before the example's
 * services, which then keep it. Reads still come from the arrangement files, but the read for one
 * scope can be held until the test releases it. RenderTheFrame waits until the frame has read its
 * arrangement. ChooseAsync opens a stripe button's context menu and invokes the popup's OnChoose
 * with a menu line.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.MainWindow;

/// <summary>
/// HeldReads is a singleton, and the query handler resolves to that same instance, so the Held and
/// Go the test sets are the ones the frame's reads see.
/// </summary>
public sealed class MainWindowFrameTests() : ExampleContext(services: services => services.AddSingleton<HeldReads>()
    .AddSingleton<IQueryHandler<GetWindowArrangement, WindowArrangement>>(provider => provider.GetRequiredService<HeldReads>()))
{
    /// <summary>
    /// Each window's Content writes a fixed text, so a test can find where the window ended up.
    /// </summary>
    private static readonly MainWindowToolWindow[] ToolWindows =
    [
        new() { Name = "files", Title = "Files", Icon = "nodes/folder", Content = body => body.AddContent(0, "the files") },
        new() { Name = "outline", Title = "Outline", Icon = "toolwindow/hierarchy", Content = body => body.AddContent(0, "the outline") },
    ];

    private IRenderedComponent<MainWindowFrame> RenderTheFrame(string scope)
    {
        IRenderedComponent<MainWindowFrame> frame = Render<MainWindowFrame>(ps => ps
            .Add(p => p.Scope, scope)
            .Add(p => p.ToolWindows, ToolWindows)
            .Add(p => p.Product, "Example")
            .Add(p => p.Logo, "logo.svg")
            .Add(p => p.Editor, (RenderFragment<WindowArrangement>)(_ => editor => editor.AddContent(0, "the editor"))));
        // The arrangement is read asynchronously, and the tests act on it, so rendering is not
        // done until it is set; the wait is bounded at ten seconds.
        frame.WaitForState(() => frame.Instance.Arrangement is not null, TimeSpan.FromSeconds(10));
        return frame;
    }

    private static async Task ChooseAsync(IRenderedComponent<MainWindowFrame> frame, string name, string line)
    {
        await frame.Find($"button.stripe-button[data-key={name}]").ContextMenuAsync(new MouseEventArgs { ClientX = 10, ClientY = 10 });
        Popup menu = frame.FindComponent<Popup>().Instance;
        await frame.InvokeAsync(() => menu.OnChoose.InvokeAsync(line));
    }

    [Fact]
    public async Task Opens_moves_splits_floats_maximizes_and_keeps_the_arrangement_of_each_scope()
    {
        IRenderedComponent<MainWindowFrame> frame = RenderTheFrame("alpha");
        Assert.Empty(frame.FindAll("section.tool-window"));
        // A closed window is not maximized, so it opens as it was.
        await ChooseAsync(frame, "files", "maximize");
        Assert.Null(frame.Instance.Arrangement.Maximized);

        // Clicking the stripe button opens files on the left side.
        await frame.Find("button.stripe-button[data-key=files]").ClickAsync(new MouseEventArgs());
        Assert.Contains("the files", frame.Find("#main-window-side-left #main-window-tool-files").TextContent);

        // After both windows move to the bottom and files is split with outline, the bottom side
        // holds two sized sections.
        await ChooseAsync(frame, "files", "move:bottom");
        frame.Find("#main-window-side-bottom #main-window-tool-files");
        await ChooseAsync(frame, "outline", "move:bottom");
        await ChooseAsync(frame, "files", "split:outline");
        Assert.Equal(2, frame.FindAll("#main-window-side-bottom section.tool-window-sized").Count);

        // A header double-click maximizes the bottom side, and the maximized window must not sit
        // inside any hidden element; Escape restores the side.
        await frame.Find("#main-window-tool-files header").DoubleClickAsync(new MouseEventArgs());
        Assert.Contains("main-window-side-maximized", frame.Find("#main-window-side-bottom").ClassName);
        Assert.Null(frame.Find("#main-window-tool-files").Closest("[hidden]"));
        await frame.Find("#main-window-tool-files").KeyDownAsync(new KeyboardEventArgs { Key = "Escape" });
        Assert.DoesNotContain("main-window-side-maximized", frame.Find("#main-window-side-bottom").ClassName);

        // Floating outline renders inside the floating container; hiding files removes its element
        // rather than hiding it.
        await ChooseAsync(frame, "outline", "mode:Floating");
        frame.Find(".floating-tool-window #main-window-tool-outline");
        await ChooseAsync(frame, "files", "hide");
        Assert.Empty(frame.FindAll("#main-window-tool-files"));

        // FlushAsync runs on the renderer's dispatcher, and the query afterwards reads back what
        // it saved.
        await frame.InvokeAsync(frame.Instance.FlushAsync);
        WindowArrangement kept = await Services.GetRequiredService<IDispatcher>().QueryAsync(new GetWindowArrangement("alpha"));
        // Size and Bounds are set to fixed values first, so the comparison covers only side, mode,
        // openness, share and order.
        Assert.Equal(
            new ToolWindowPosition { Side = ToolWindowSide.Bottom, Mode = ToolWindowMode.Floating, IsOpen = true, Share = 1, Order = 1 },
            kept.PositionOf("outline") with { Size = 0, Bounds = null });
        Assert.False(kept.PositionOf("files").IsOpen);

        // Beta has no saved arrangement and shows no tool windows; returning to alpha reads its
        // saved arrangement, with outline still floating.
        frame.Render(ps => ps.Add(p => p.Scope, "beta"));
        frame.WaitForState(() => frame.Instance.Arrangement?.ToolWindows.Count == 0, TimeSpan.FromSeconds(10));
        frame.Render(ps => ps.Add(p => p.Scope, "alpha"));
        frame.WaitForState(() => frame.Instance.Arrangement?.PositionOf("outline").Mode == ToolWindowMode.Floating, TimeSpan.FromSeconds(10));

        // Come back to while another scope is read, a scope is read again and stays shown.
        HeldReads reads = Services.GetRequiredService<HeldReads>();
        // Beta's read now waits on Go while alpha's read proceeds. Releasing Go lets beta's read
        // finish late, yet the frame ends on a new alpha arrangement with outline floating.
        reads.Held = "beta";
        WindowArrangement shown = frame.Instance.Arrangement;
        frame.Render(ps => ps.Add(p => p.Scope, "beta"));
        frame.Render(ps => ps.Add(p => p.Scope, "alpha"));
        reads.Go.SetResult();
        frame.WaitForState(() => frame.Instance.Arrangement != shown, TimeSpan.FromSeconds(10));
        Assert.Equal(ToolWindowMode.Floating, frame.Instance.Arrangement.PositionOf("outline").Mode);
    }

    [Fact]
    public async Task Lays_the_open_undocked_windows_out_in_their_arrangement_order()
    {
        // Saves gamma directly, with MovedTo giving outline 0 and files 1 on the right side, both
        // undocked and open.
        await Services.GetRequiredService<IDispatcher>().SendAsync(new SaveWindowArrangement("gamma", WindowArrangement.Empty
            .MovedTo("files", ToolWindowSide.Right, 1).InMode("files", ToolWindowMode.Undocked).Opened("files")
            .MovedTo("outline", ToolWindowSide.Right, 0).InMode("outline", ToolWindowMode.Undocked).Opened("outline")));
        IRenderedComponent<MainWindowFrame> frame = RenderTheFrame("gamma");
        // The undocked windows are laid out by that order, outline first, not in the order they
        // were added.
        Assert.Equal(["main-window-tool-outline", "main-window-tool-files"], frame.FindAll(".main-window-undocked section.tool-window").Select(tool => tool.Id));
    }

    /// <summary>Reads the arrangements from their files, but holds the read of <see cref="Held"/> until <see cref="Go"/> is done.</summary>
    private sealed class HeldReads(DesktopDataFolder folder) : IQueryHandler<GetWindowArrangement, WindowArrangement>
    {
        /// <summary>
        /// The scope whose read is held; null holds none.
        /// </summary>
        public string? Held { get; set; }

        /// <summary>
        /// Completed by the test to release a held read; once completed, any later read of Held
        /// passes straight through.
        /// </summary>
        public TaskCompletionSource Go { get; } = new();

        /// <summary>
        /// Waits only when the queried scope equals Held, then answers from a new
        /// WindowArrangementFiles over the data folder for each query.
        /// </summary>
        public async Task<WindowArrangement> HandleAsync(GetWindowArrangement query, CancellationToken cancellationToken)
        {
            if (query.Scope == Held)
                await Go.Task;
            return await new WindowArrangementFiles(folder).HandleAsync(query, cancellationToken);
        }
    }
}
