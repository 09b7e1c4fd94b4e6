/*
 * Draws the main window's frame: a caption bar, stripes of buttons, docked, undocked and floating
 * tool windows around an editor region, a status bar and an options popup. OnParametersSetAsync
 * reads the arrangement for a scope through the dispatcher. Each later change of the arrangement
 * goes through ArrangeAsync, which stores it, calls Resolve to build a DesktopArrangement from it
 * and the measured sizes, pushes derived values into ObservedState holders, and asks a SpacedSave
 * to write it back. Measurements and dragged pane shares call Resolve alone and are not saved. The
 * frame itself re-renders only when the resolved layout differs; the regions follow their own
 * holders.
 */
#nullable disable warnings
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Desktop.Ui.Components.Window;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>
/// The frame of the main window: the caption bar, the tool windows around the program's editor and their
/// arrangement, which is read for each scope and saved again after it changes.
/// </summary>
public sealed class MainWindowFrame : ComponentBase, IAsyncDisposable, IHandleEvent
{
	/// <summary>
	/// How long a change of the arrangement waits before it is saved.
	/// </summary>
	public static readonly TimeSpan SaveInterval = TimeSpan.FromMilliseconds(milliseconds: 500);

	/// <summary>
	/// Name of the CSS custom property that carries a pixel size. SideStyle and UndockedStyle set
	/// it inline, and the stacks and splitters get the same name as their Variable parameter.
	/// </summary>
	private const string ToolWindowSize = "--tool-window-size";

	// The keys the options menu's items carry.
	private const string TheMove = "move";

	/// <summary>
	/// Prefix of a split item's key; the partner's name follows the colon. ChooseAsync cuts
	/// TheSplit.Length + 1 characters, so "split:search" gives "search".
	/// </summary>
	private const string TheSplit = "split";

	/// <summary>
	/// Mode items use this plus ":" and the enum value as interpolation formats it, such as
	/// "mode:Floating". The bare key names the submenu parent, which ChooseAsync ignores.
	/// </summary>
	private const string TheMode = "mode";

	/// <summary>
	/// ChooseAsync matches this key and TheHide exactly, after the move, split and mode keys have
	/// been tried.
	/// </summary>
	private const string TheMaximize = "maximize";

	private const string TheHide = "hide";

	/// <summary>
	/// Added as an attribute with no value to each element this frame opens itself. Components it
	/// opens do not get it from here.
	/// </summary>
	private const string Scoped = "b-nq4pj1hkqz";

	/// <summary>
	/// Worked for a 1000px top row: min(50%, 100% - 480px) is min(500, 520) = 500, and max(180,
	/// 500) keeps 500. In a 500px row, min(250, 20) = 20 is raised to 180. Invariant culture keeps
	/// the numbers free of local formatting.
	/// </summary>
	private static readonly string TopStyle =
		string.Create(CultureInfo.InvariantCulture, $"--tool-window-max-width: max({180}px, min(50%, 100% - {480}px))");
	/// <summary>
	/// Worked for 600px panes: 100% - 200px is 400, and max(120, 400) keeps 400. At 250px, 50 is
	/// raised to 120.
	/// </summary>
	private static readonly string PanesStyle =
		string.Create(
			CultureInfo.InvariantCulture,
			$"--tool-window-max-height: max({120}px, 100% - {200}px)");

	/// <summary>
	/// Marks the caption bar as the part of the window a drag moves it by.
	/// </summary>
	private static readonly IReadOnlyDictionary<string, object> TheCaption =
		new Dictionary<string, object>(StringComparer.Ordinal)
		{
			["data-window-caption"] = string.Empty,
		};

	/// <summary>
	/// The sides a tool window can be moved to, in the menu's order.
	/// </summary>
	private static readonly ToolWindowSide[] TheSides =
	[
		ToolWindowSide.Left,
		ToolWindowSide.Right,
		ToolWindowSide.Bottom,
	];

	/// <summary>
	/// The modes a tool window can be in, in the menu's order.
	/// </summary>
	private static readonly ToolWindowMode[] TheModes =
	[
		ToolWindowMode.Docked,
		ToolWindowMode.Undocked,
		ToolWindowMode.Floating,
	];

	/// <summary>
	/// Its token goes to the arrangement query and to every save request. DisposeAsync cancels it,
	/// so a pending read ends with an OperationCanceledException, which OnParametersSetAsync
	/// swallows only once _disposed is set.
	/// </summary>
	private readonly CancellationTokenSource _leaving = new();

	// Every open tool window's own component, by name.
	private readonly Dictionary<string, ToolWindow> _windows = new(StringComparer.Ordinal);

	// Every stripe button's own component, by name.
	private readonly Dictionary<string, StripeButton> _buttons = new(StringComparer.Ordinal);

	// The measured length of each side's stack.
	private readonly Dictionary<ToolWindowSide, int> _lengths = [];

	// The shares panes were resized to, as a fraction of their side's length.
	private readonly Dictionary<(ToolWindowSide Side, string Name), double> _fractions = [];

	/// <summary>
	/// One observed view per tool window name. ViewOf creates each one on first use and nothing
	/// removes it, so a window closed and opened again gets the same holder back.
	/// </summary>
	private readonly Dictionary<string, ObservedState<ToolWindowView>> _views = new(StringComparer.Ordinal);

	/// <summary>
	/// Resolve fills this holder with the left side's buttons at the top and the bottom side's
	/// buttons below them.
	/// </summary>
	private readonly ObservedState<StripeView> _stripe = new(StripeView.Empty);
	/// <summary>
	/// Holds the right side's buttons with an empty bottom list. It is drawn only while the right
	/// side has any button.
	/// </summary>
	private readonly ObservedState<StripeView> _rightStripe = new(StripeView.Empty);

	// Every region the frame draws, made once.
	private RenderFragment<BarView> _barContent;
	/// <summary>
	/// These fragments are built once in the constructor through MakeTheRegions. The same delegate
	/// instances are therefore passed to the regions on every render.
	/// </summary>
	private RenderFragment<ToolWindowView> _toolContent;
	private RenderFragment<StripeView> _stripeContent;
	private RenderFragment<StripeView> _rightStripeContent;
	private RenderFragment<EditorView> _editorContent;

	/// <summary>
	/// These delegates are bound once in the constructor, so the parameters handed to the panes,
	/// stacks and centre stay the same instances across renders.
	/// </summary>
	private readonly Func<string, KeyboardEventArgs, Task> _press;
	private readonly Func<string, Task> _enter;
	private readonly Func<MainWindowToolWindow, string> _idOfTool;
	private readonly Func<MainWindowToolWindow, MainWindowToolWindow, string> _labelOfSplit;


	/// <summary>
	/// Created in OnInitialized, which runs before the first OnParametersSetAsync calls Set on it.
	/// Restate still guards it with a null check.
	/// </summary>
	private ObservedState<BarView> _bar;
	/// <summary>
	/// Stays null until the first scope has been read, and Resolve returns early while it is null.
	/// Each scope that is read replaces it with a new holder.
	/// </summary>
	private ObservedState<EditorView> _editor;

	// Set from OnParametersSetAsync once a scope's own layout has been read, no arrangement before then.
	private WindowArrangement _arrangement;
	/// <summary>
	/// The layout Resolve last computed. It stays null until a scope has been read, and
	/// BuildRenderTree draws the body's contents only when it is not null.
	/// </summary>
	private DesktopArrangement _desktop;
	/// <summary>
	/// The scope whose arrangement _arrangement holds. SaveAsync writes under this name at the time
	/// it runs.
	/// </summary>
	private string _shownScope;
	/// <summary>
	/// The scope whose query is in flight, or null. A later read of another scope overwrites it, so
	/// the earlier read's result is dropped when it arrives.
	/// </summary>
	private string _reading;

	/// <summary>
	/// Each shown scope gets its own saver. It is disposed before another scope is read.
	/// </summary>
	private SpacedSave _save;

	// The last measured length of each container.
	private int? _width;
	/// <summary>
	/// Reported by the splitters and floating windows and passed to DesktopArrangement.Of. Both
	/// stay null until something has been measured, and neither is reset when the scope changes.
	/// </summary>
	private int? _height;

	/// <summary>
	/// Names the tool window whose options popup is open and where the popup is anchored. It is
	/// null while the popup is closed and is cleared when another scope is shown.
	/// </summary>
	private (string Name, PopupOrigin Origin)? _menu;

	/// <summary>
	/// Names a tool window whose options button or stripe button takes the focus after the next
	/// render. OnAfterRenderAsync clears it as soon as it reads it.
	/// </summary>
	private string _focusAfterRender;

	/// <summary>
	/// Makes DisposeAsync run once. It also lets OnParametersSetAsync stop after an await that
	/// ended during disposal.
	/// </summary>
	private bool _disposed;

	/// <summary>
	/// Filled by the Window property on first use, which is OnInitialized. Later values of the
	/// cascaded window are not picked up, and DisposeAsync unsubscribes from this same instance.
	/// </summary>
	private IDesktopWindow _window;

	/// <summary>
	/// _labelOfSplit reads Text only when a stack invokes it. By then the injected localizer is
	/// set, even though it is still null while this constructor runs.
	/// </summary>
	public MainWindowFrame()
	{
		_press = PressAsync;
		_enter = HideTheUndockedButAsync;
		_idOfTool = tool => IdOf(tool.Name);
		_labelOfSplit = (first, second) => Text["MainWindowFrame_ResizeSplit", first.Title, second.Title];
		MakeTheRegions();
	}


	/// <summary>
	/// When this differs from the shown scope and from the one being read, OnParametersSetAsync
	/// starts reading that scope's arrangement.
	/// </summary>
	[Parameter, EditorRequired]
	public required string Scope { get; set; }

	[Parameter, EditorRequired]
	public required IReadOnlyList<MainWindowToolWindow> ToolWindows { get; set; }

	[Parameter]
	public RenderFragment ToolbarStart { get; set; }

	[Parameter]
	public RenderFragment ToolbarEnd { get; set; }

	[Parameter, EditorRequired]
	public required string Product { get; set; }

	[Parameter, EditorRequired]
	public required string Logo { get; set; }

	[Parameter]
	public string Version { get; set; }

	[Parameter]
	public string Id { get; set; }

	[Parameter]
	public RenderFragment Banner { get; set; }

	/// <summary>
	/// Receives the current arrangement. It is wrapped in an EditorView, whose comparer lets the
	/// editor region skip a re-render unless the fragment or DesktopArrangement.SameForTheApp says
	/// otherwise.
	/// </summary>
	[Parameter, EditorRequired]
	public required RenderFragment<WindowArrangement> Editor
	{
		get;
		set;
	}

	[Parameter]
	public RenderFragment StatusBar { get; set; }

	[Parameter]
	public RenderFragment ChildContent { get; set; }

	[CascadingParameter] private IDesktopWindow CascadedWindow { get; set; }

	[Inject] private IDispatcher Dispatcher { get; set; }

	[Inject] private TimeProvider Clock { get; set; }

	[Inject] private Keyboard Keyboard { get; set; }

	[Inject] private IStringLocalizer<MainWindowFrame> Text { get; set; }

	// The cascaded window when there is one, the chromeless one otherwise.
	private IDesktopWindow Window => _window ??= CascadedWindow ?? ChromelessDesktopWindow.Instance;

	/// <summary>Gets the layout the frame is currently showing, <see langword="null"/> until the scope's
	/// own is read.</summary>
	public WindowArrangement Arrangement => _arrangement;


	/// <summary>
	/// Opens a tool window, restoring another one that is maximized; does nothing while no arrangement is read.
	/// </summary>
	public Task OpenAsync(string name)
	{
		// Worked: with "terminal" maximized, opening "files" first clears the maximized one and
		// then calls Opened("files"). Opening "terminal" itself keeps it maximized.
		ArgumentNullException.ThrowIfNull(name);
		if (_arrangement is null)
		{
			return Task.CompletedTask;
		}

		WindowArrangement opened = _arrangement.Maximized is { } maximized && maximized != name
			? _arrangement.WithMaximized(maximized: null)
			: _arrangement;
		return ArrangeAsync(opened.Opened(name));
	}

	/// <summary>
	/// Applies a change to the frame's arrangement; does nothing while no arrangement is read.
	/// </summary>
	public Task ChangeArrangementAsync(Func<WindowArrangement, WindowArrangement> change)
	{
		// A change that returns null throws an ArgumentNullException named for the change
		// parameter, and the stored arrangement stays as it was.
		ArgumentNullException.ThrowIfNull(change);
		if (_arrangement is null)
		{
			return Task.CompletedTask;
		}

		WindowArrangement arrangement = change(_arrangement);
		ArgumentNullException.ThrowIfNull(arrangement, nameof(change));
		return ArrangeAsync(arrangement);
	}

	/// <summary>Moves the focus to a tool window's stripe button, if it is drawn.</summary>
	public ValueTask FocusStripeButtonAsync(string name) =>
		_buttons.TryGetValue(name, out StripeButton button) ? button.FocusAsync() : ValueTask.CompletedTask;

	/// <summary>Saves a pending change of the arrangement now.</summary>
	public Task FlushAsync() => _save?.FlushAsync() ?? Task.CompletedTask;

	/// <summary>
	/// Repeated calls return at once. Teardown runs in order: the state subscription is removed,
	/// the saver is disposed, and then the shared token is cancelled and disposed.
	/// </summary>
	public async ValueTask DisposeAsync()
	{
		if (_disposed)
		{
			return;
		}

		_disposed = true;
		// Null only when OnInitialized never ran, since that is where the Window property fills
		// it.
		if (_window is not null)
		{
			_window.StateChanged -= Restate;
		}

		if (_save is not null)
		{
			await _save.DisposeAsync();
		}

		await _leaving.CancelAsync();
		_leaving.Dispose();
	}

	/// <summary>
	/// The callback runs without the automatic re-render that ComponentBase would add after each
	/// event. Handlers here therefore call StateHasChanged themselves, directly or through Resolve.
	/// </summary>
	Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object arg) => callback.InvokeAsync(arg);

	/// <summary>
	/// While one await is pending, the renderer can call this method again with new parameters.
	/// Each pass therefore compares its own captured scope with _reading.
	/// </summary>
	protected override async Task OnParametersSetAsync()
	{
		ArgumentNullException.ThrowIfNull(Scope);
		ArgumentNullException.ThrowIfNull(ToolWindows);
		// Runs on every parameter set because the toolbar fragments, product, logo and version are
		// parameters. The holder decides whether the bar's region re-renders.
		_bar.Set(BarOf());
		// A scope that is shown already, or is being read, is not read again; the layout is only
		// re-resolved, because ToolWindows or Editor may have changed. A shown scope come back to
		// while another is read is read again, as its saver is gone.
		if ((Scope == _shownScope && _reading is null) || Scope == _reading)
		{
			// A scope that is still being read returns here without resolving. Its read resolves
			// once it finishes.
			if (Scope == _shownScope)
			{
				Resolve();
			}

			return;
		}

		// Captured because Scope can change during the awaits below. The read stays tied to the
		// scope it started for.
		string scope = Scope;
		_reading = scope;
		// The old scope's saver goes before _shownScope and _arrangement switch, because SaveAsync
		// reads both when it runs.
		if (_save is not null)
		{
			await _save.DisposeAsync();
		}

		// Disposal may have finished while the old saver was being disposed. In that case no query
		// is sent.
		if (_disposed)
		{
			return;
		}

		WindowArrangement arrangement;
		try
		{
			// Worked: shown "a", reading "b", then Scope goes back to "a". The condition above
			// fails because _reading is set, so "a" is read again, and when "b" arrives it no
			// longer matches _reading and is dropped.
			arrangement = await Dispatcher.QueryAsync<WindowArrangement>(new GetWindowArrangement(scope), _leaving.Token);
		}
		catch (OperationCanceledException) when (_disposed)
		{
			return;
		}

		// A later parameter set has started reading another scope. This result belongs to a scope
		// that is no longer wanted.
		if (_reading != scope)
		{
			return;
		}

		// The scope switch happens in one step after the read. Pane shares and the open menu
		// belong to the old scope and are cleared, while the measured container sizes are kept.
		_reading = null;
		_arrangement = arrangement;
		_shownScope = scope;
		_menu = null;
		_fractions.Clear();
		_editor = new ObservedState<EditorView>(new EditorView(arrangement, Editor), EditorView.Comparer);
		// The saver calls SaveAsync through InvokeAsync, so the save reads this component's state
		// on its dispatcher.
		_save = new SpacedSave(Clock, SaveInterval, InvokeAsync, SaveAsync);
		Resolve();
	}

	/// <summary>
	/// Subscribing here also fixes the window that the Window property caches for the component's
	/// lifetime.
	/// </summary>
	protected override void OnInitialized()
	{
		_bar = new ObservedState<BarView>(BarOf());
		Window.StateChanged += Restate;
	}

	/// <summary>
	/// Renders before any arrangement exists, so the bar and an empty body are drawn. It also
	/// renders while the shown scope matches Scope. While another scope is being read, renders are
	/// skipped and the previous layout stays on screen.
	/// </summary>
	protected override bool ShouldRender() => _arrangement is null || _shownScope == Scope;

	/// <summary>
	/// Drawn components are pruned first. The focus then goes to the window's options button if the
	/// window is open and not hidden by a maximized one, and to its stripe button otherwise. After
	/// HideAsync, the window is closed, so its stripe button gets the focus.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		LetGoOfWhatIsNotDrawn();
		string name = _focusAfterRender;
		if (name is null)
		{
			return;
		}

		_focusAfterRender = null;
		DesktopArrangement arranged = _desktop;
		if (arranged is not null && arranged.IsOpen(name) && !arranged.IsHiddenByTheMaximized(name) &&
		    _windows.TryGetValue(name, out ToolWindow tool))
		{
			await tool.FocusOptionsAsync();
		}
		else if (_buttons.TryGetValue(name, out StripeButton button))
		{
			await button.FocusAsync();
		}
	}

	// Forgets the components of tool windows and buttons that are no longer drawn.
	private void LetGoOfWhatIsNotDrawn()
	{
		// Names are collected first because removing entries while enumerating a dictionary would
		// throw. A name can be listed twice, so the loop below tests each dictionary again before
		// removing from it.
		List<string> gone = null;
		foreach (string name in _windows.Keys)
		{
			if (_desktop is null || !_desktop.IsOpen(name))
			{
				(gone ??= new List<string>()).Add(name);
			}
		}

		foreach (string name in _buttons.Keys)
		{
			if (_desktop?.Find(name) is null)
			{
				(gone ??= new List<string>()).Add(name);
			}
		}

		if (gone is null)
		{
			return;
		}

		foreach (string name in gone)
		{
			if (_desktop is null || !_desktop.IsOpen(name))
			{
				_windows.Remove(name);
			}

			if (_desktop?.Find(name) is null)
			{
				_buttons.Remove(name);
			}
		}
	}

	/// <summary>
	/// Returns the saver's task. Before any scope is read the saver is null and nothing is saved,
	/// but the public entry points have already returned early in that case.
	/// </summary>
	private Task ArrangeAsync(WindowArrangement arrangement)
	{
		_arrangement = arrangement;
		Resolve();
		return _save?.AskAsync(_leaving.Token) ?? Task.CompletedTask;
	}

	/// <summary>
	/// Turns the stored arrangement into a DesktopArrangement using the measured width, height,
	/// side lengths and pane fractions. It then refreshes the editor, stripe and view holders.
	/// StateHasChanged runs only on the first resolve or when LaysOutAs reports a different layout;
	/// other changes reach the page through the holders.
	/// </summary>
	private void Resolve()
	{
		WindowArrangement arrangement = _arrangement;
		if (arrangement is null || _editor is null)
		{
			return;
		}

		DesktopArrangement before = _desktop;
		DesktopArrangement arranged = DesktopArrangement.Of(ToolWindows, arrangement, _width, _height, _lengths, _fractions);
		_desktop = arranged;
		_editor.Set(new EditorView(arrangement, Editor));
		_stripe.Set(new StripeView(
			ButtonsOf(arranged, ToolWindowSide.Left),
			ButtonsOf(arranged, ToolWindowSide.Bottom)));
		_rightStripe.Set(new StripeView(ButtonsOf(arranged, ToolWindowSide.Right), []));
		// Only open windows get a new view. A closed window keeps its last view until it opens
		// again.
		foreach (MainWindowToolWindow tool in ToolWindows)
		{
			if (arranged.IsOpen(tool.Name))
			{
				ViewOf(tool.Name).Set(new ToolWindowView(
					tool,
					IdOf(tool.Name),
					arranged.ShareOf(tool.Name),
					PlacementOf(arranged.PositionOf(tool.Name).Side),
					arranged.IsHiddenByTheMaximized(tool.Name)));
			}
		}

		if (before is null || !before.LaysOutAs(arranged))
		{
			StateHasChanged();
		}
	}

	/// <summary>
	/// Builds one button per tool DesktopArrangement lists on the side, marked selected when it is
	/// open. Tooltips on the right stripe open to the left and all others to the right.
	/// </summary>
	private static StripeButtonView[] ButtonsOf(DesktopArrangement arranged, ToolWindowSide side)
	{
		IReadOnlyList<MainWindowToolWindow> tools = arranged.ButtonsOn(side);
		StripeButtonView[] buttons = new StripeButtonView[tools.Count];
		TooltipPlacement placement = side == ToolWindowSide.Right ? TooltipPlacement.Left : TooltipPlacement.Right;
		for (int index = 0; index < tools.Count; index++)
		{
			buttons[index] = new StripeButtonView(tools[index], arranged.IsOpen(tools[index].Name), placement);
		}

		return buttons;
	}

	/// <summary>
	/// Creates a holder on first use with no share and not hidden. Resolve then sets the real
	/// values. A name that the current layout cannot find throws an ArgumentException.
	/// </summary>
	private ObservedState<ToolWindowView> ViewOf(string name)
	{
		if (!_views.TryGetValue(name, out ObservedState<ToolWindowView> view))
		{
			MainWindowToolWindow tool = _desktop?.Find(name);
			if (tool is null)
			{
				throw new ArgumentException("No tool window '" + name + "' is declared.", nameof(name));
			}

			view = new ObservedState<ToolWindowView>(new ToolWindowView(
				tool,
				IdOf(name),
				null,
				PlacementOf(_desktop.PositionOf(name).Side),
				false));
			_views[name] = view;
		}

		return view;
	}

	/// <summary>
	/// The bar values come from the window and the parameters. LeavesTheRoom holds for macOS chrome
	/// except in full screen, and DrawsTheButtons holds only for Windows chrome. _barContent tests
	/// DrawsThePicture first, then LeavesTheRoom, then DrawsTheButtons.
	/// </summary>
	private BarView BarOf() => new()
	{
		Dragged = DesktopWindows.IsDragged(Window),
		LeavesTheRoom = Window.Chrome == DesktopWindowChrome.MacOS && Window.State != DesktopWindowState.FullScreen,
		DrawsThePicture = DesktopWindows.DrawsThePictureOfTheButtons(Window),
		DrawsTheButtons = Window.Chrome == DesktopWindowChrome.Windows,
		Start = ToolbarStart,
		End = ToolbarEnd,
		Product = Product,
		Logo = Logo,
		Version = Version,
	};

	/// <summary>
	/// Reads the arrangement and scope current when it runs, not those of the call that asked for
	/// it, so several quick changes end in one save of the latest arrangement. Cancellation through
	/// its own token and IO, access and disposal errors are swallowed; any other exception
	/// propagates.
	/// </summary>
	private async Task SaveAsync(CancellationToken cancellationToken)
	{
		if (_arrangement is not { } arrangement || _shownScope is not { } scope)
		{
			return;
		}

		try
		{
			await Dispatcher.SendAsync(new SaveWindowArrangement(scope, arrangement), cancellationToken);
		}
		catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
		{
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ObjectDisposedException)
		{
		}
	}

	/// <summary>
	/// An empty Id becomes null, and Blazor then leaves the id attribute off the root element.
	/// </summary>
	private string WindowId => string.IsNullOrEmpty(Id) ? null : Id;

	/// <summary>
	/// Worked: with Id "w2" a tool named "files" gets "w2-tool-files". Without an Id it gets
	/// "main-window-tool-files".
	/// </summary>
	private string IdPrefix => WindowId ?? "main-window";

	private string IdOf(string name) => IdPrefix + "-tool-" + name;

	/// <summary>
	/// Any side other than Left and Right is named "bottom".
	/// </summary>
	private static string SideName(ToolWindowSide side) => side switch
	{
		ToolWindowSide.Left => "left",
		ToolWindowSide.Right => "right",
		_ => "bottom",
	};

	/// <summary>
	/// Gives values such as "main-window-side-left". The side's div uses it as its id, and the
	/// side's splitter receives it as Controls.
	/// </summary>
	private string SideId(ToolWindowSide side) => IdPrefix + "-side-" + SideName(side);

	/// <summary>
	/// Any side other than Right and Bottom maps to the left placement.
	/// </summary>
	private static ToolWindowPlacement PlacementOf(ToolWindowSide side) => side switch
	{
		ToolWindowSide.Right => ToolWindowPlacement.Right,
		ToolWindowSide.Bottom => ToolWindowPlacement.Bottom,
		_ => ToolWindowPlacement.Left,
	};

	/// <summary>
	/// The class list depends on the window's side in the resolved layout, so it needs _desktop to
	/// be set.
	/// </summary>
	private string UndockedClassOf(string name) =>
		"main-window-undocked main-window-undocked-" + SideName(_desktop.PositionOf(name).Side);

	/// <summary>
	/// Copies the side's limits from DesktopArrangement into the splitter's own type.
	/// </summary>
	private SplitterLimits SplitterLimitsOn(ToolWindowSide side)
	{
		ToolWindowLimits limits = _desktop.LimitsOn(side);
		return new SplitterLimits
		{
			Minimum = limits.Minimum,
			Maximum = limits.Maximum,
			Default = limits.Default,
		};
	}

	/// <summary>
	/// Worked: a side size of 320 gives "--tool-window-size: 320px".
	/// </summary>
	private string SideStyle(ToolWindowSide side) =>
		string.Create(CultureInfo.InvariantCulture, $"{ToolWindowSize}: {_desktop.SizeOn(side)}px");

	/// <summary>
	/// Uses the size DesktopArrangement gives for this undocked window, in the same property as the
	/// sides.
	/// </summary>
	private string UndockedStyle(string name) =>
		string.Create(CultureInfo.InvariantCulture, $"{ToolWindowSize}: {_desktop.UndockedSizeOf(name)}px");

	/// <summary>
	/// Null when DesktopArrangement names no window as sized on that side. The splitter then gets
	/// no label.
	/// </summary>
	private string ResizeLabelOf(ToolWindowSide side)
	{
		MainWindowToolWindow tool = _desktop.SizedOn(side);
		return tool is null ? null : Text["MainWindowFrame_Resize", tool.Title].Value;
	}

	// Remembers the shares of two panes a splitter between them was dragged to.
	private void ResizeTheShare(ToolWindowSide side, ItemResized<MainWindowToolWindow> resized)
	{
		// Worked: with a measured length of 600, a pane dragged to 200 and its neighbour to 400
		// are stored as about 0.333 and 0.667. An unknown or zero length returns early, which
		// avoids dividing by zero. These shares are not saved and are cleared when another scope
		// is shown.
		int length = _lengths.GetValueOrDefault(side);
		if (length <= 0)
		{
			return;
		}

		_fractions[(side, resized.Item.Name)] = (double)resized.Size / length;
		_fractions[(side, resized.Neighbour.Name)] = (double)resized.NeighbourSize / length;
		Resolve();
	}

	/// <summary>
	/// Dragging a side's splitter resizes the window DesktopArrangement names as sized on that
	/// side, and the change is saved. Nothing happens when no window is sized there.
	/// </summary>
	private Task ResizeAsync(ToolWindowSide side, int size)
	{
		MainWindowToolWindow tool = _desktop?.SizedOn(side);
		if (tool is null)
		{
			return Task.CompletedTask;
		}

		return ArrangeAsync(_arrangement.Resized(tool.Name, size));
	}

	/// <summary>
	/// An unchanged length returns before Resolve, so repeated reports of the same length cause no
	/// work.
	/// </summary>
	private void TakeTheLength(ToolWindowSide side, int length)
	{
		if (_lengths.TryGetValue(side, out int known) && known == length)
		{
			return;
		}

		_lengths[side] = length;
		Resolve();
	}

	/// <summary>
	/// Sides that ToolWindowSizing.IsUnder reports update the height, and the others update the
	/// width. Only a changed value leads to Resolve.
	/// </summary>
	private void Measure(ToolWindowSide side, int area)
	{
		if (ToolWindowSizing.IsUnder(side))
		{
			if (_height == area)
			{
				return;
			}

			_height = area;
		}
		else
		{
			if (_width == area)
			{
				return;
			}

			_width = area;
		}

		Resolve();
	}

	/// <summary>
	/// Floating windows report both dimensions at once. Resolve runs only if either one changed.
	/// </summary>
	private void Measure(AreaSize area)
	{
		if (_width == area.Width && _height == area.Height)
		{
			return;
		}

		_width = area.Width;
		_height = area.Height;
		Resolve();
	}

	/// <summary>
	/// Saved bounds are passed through Within with the current panes size. A window without saved
	/// bounds is centred in the panes.
	/// </summary>
	private FloatingBounds FloatingBoundsOf(string name)
	{
		(int width, int height) = _desktop.Panes;
		ToolWindowBounds bounds = _desktop.PositionOf(name).Bounds?.Within(width, height) ??
		                          ToolWindowBounds.CentredIn(width, height);
		return new FloatingBounds
		{
			X = bounds.X,
			Y = bounds.Y,
			Width = bounds.Width,
			Height = bounds.Height,
		};
	}

	/// <summary>
	/// Keeps the place a floating window was moved or resized to.
	/// </summary>
	private Task PlaceAsync(
		string name, FloatingBounds bounds)
	{
		// A place reported for a window that is no longer floating, such as one whose mode changed
		// first, is ignored. The panes size goes along so FloatingAt can relate the bounds to it.
		DesktopArrangement arranged = _desktop;
		if (arranged is null ||
		    arranged.PositionOf(name).Mode != ToolWindowMode.Floating)
		{
			return Task.CompletedTask;
		}

		(int Width, int Height) panes = arranged.Panes;
		return ArrangeAsync(_arrangement.FloatingAt(name, new ToolWindowBounds
		{
			X = bounds.X,
			Y = bounds.Y,
			Width = bounds.Width,
			Height = bounds.Height,
		}, panes.Width, panes.Height));
	}

	/// <summary>Opens a closed tool window or hides an open one, as its stripe button does.</summary>
	private Task ToggleAsync(string name)
	{
		// A window that is open and visible is hidden, after being restored if it was maximized. A
		// window hidden by another's maximizing counts as closed, so it is opened, and OpenAsync
		// restores the other.
		DesktopArrangement arranged = _desktop;
		if (arranged is null)
		{
			return Task.CompletedTask;
		}

		if (arranged.IsOpen(name) && !arranged.IsHiddenByTheMaximized(name))
		{
			return ArrangeAsync(Unmaximized(name).Hidden(name));
		}

		// An undocked window takes the focus when it opens.
		if (arranged.PositionOf(name).Mode == ToolWindowMode.Undocked)
		{
			_focusAfterRender = name;
		}

		return OpenAsync(name);
	}

	/// <summary>
	/// Setting _focusAfterRender sends the focus to the window's stripe button after the render,
	/// since the window is then closed.
	/// </summary>
	private Task HideAsync(string name)
	{
		_focusAfterRender = name;
		return ArrangeAsync(Unmaximized(name).Hidden(name));
	}

	// Restores a maximized window before it is closed.
	private WindowArrangement Unmaximized(string name) => _arrangement.Maximized == name
		? _arrangement.WithMaximized(maximized: null)
		: _arrangement;

	// Hides every open undocked window but the one kept.
	private Task HideTheUndockedButAsync(string kept)
	{
		// This is bound as the panes' and centre's OnEnter. Each open undocked window other than
		// the kept one is hidden. When none is, hidden keeps the same reference and nothing is
		// arranged or saved.
		DesktopArrangement arranged = _desktop;
		if (arranged is null || _arrangement is not { } arrangement)
		{
			return Task.CompletedTask;
		}

		WindowArrangement hidden = arrangement;
		foreach (MainWindowToolWindow tool in arranged.UndockedOpen)
		{
			if (tool.Name != kept)
			{
				hidden = hidden.Hidden(tool.Name);
			}
		}

		return ReferenceEquals(
			hidden,
			arrangement)
			? Task.CompletedTask
			: ArrangeAsync(hidden);
	}

	/// <summary>Maximizes an open docked tool window, or restores it when it is maximized already.</summary>
	private Task ToggleMaximizedAsync(string name)
	{
		// Worked: maximizing "files" stores it as maximized, and the same request again stores
		// null. Undocked, floating and closed windows return at once.
		DesktopArrangement arranged = _desktop;
		// Only open docked windows can be maximized; for any other the request does nothing.
		if (arranged is null || arranged.PositionOf(name) is not { IsOpen: true, Mode: ToolWindowMode.Docked })
		{
			return Task.CompletedTask;
		}

		return ArrangeAsync(_arrangement.WithMaximized(arranged.Maximized == name ? null : name));
	}

	/// <summary>
	/// A double click on a header toggles maximizing in the same way as the menu item and the key.
	/// </summary>
	private Task MaximizeByTheHeaderAsync(string name) => ToggleMaximizedAsync(name);

	/// <summary>
	/// Escape restores only the window that is maximized itself. For any other window it does
	/// nothing.
	/// </summary>
	private Task RestoreAsync(string name) => _desktop?.Maximized == name
		? ArrangeAsync(_arrangement.WithMaximized(maximized: null))
		: Task.CompletedTask;

	/// <summary>
	/// Keyboard.Maximizes decides which key press toggles maximizing. Any other key does nothing.
	/// </summary>
	private Task PressAsync(string name, KeyboardEventArgs key) => Keyboard.Maximizes(key)
		? ToggleMaximizedAsync(name)
		: Task.CompletedTask;

	/// <summary>
	/// Opens a tool window's options menu beside its options button.
	/// </summary>
	private void OpenTheOptions(string name)
	{
		// The popup is anchored to the element whose id ToolWindow.OptionsIdOf derives from this
		// window's id.
		_menu = (name, PopupOrigin.Beside(ToolWindow.OptionsIdOf(IdOf(name))));
		StateHasChanged();
	}

	/// <summary>
	/// Opens a tool window's options menu where the pointer was.
	/// </summary>
	private void OpenTheMenuAt(string name,
		MouseEventArgs pointer)
	{
		// The popup opens at the pointer's client coordinates, as a right click on a stripe button
		// reports them.
		_menu = (name, PopupOrigin.At(pointer.ClientX, pointer.ClientY));
		StateHasChanged();
	}

	// The button of the tool window the menu was for takes the focus again once the menu closes.
	private void CloseTheMenu()
	{
		// Only an open menu sets a focus target. Closing an already closed menu just re-renders.
		if (_menu is { } open)
		{
			_focusAfterRender = open.Name;
		}

		_menu = null;
		StateHasChanged();
	}

	/// <summary>
	/// The options menu of a tool window: its side, the panes it can split with, its mode, maximize and hide.
	/// </summary>
	private IReadOnlyList<PopupCell> MenuOf(string name)
	{
		// Worked: a docked open window on the left gets "Move to" with "move:left" checked, one
		// split item per partner such as "split:search", "Mode" with "mode:Docked" checked,
		// Maximize or Restore, and Hide. A closed window gets neither Maximize nor Hide.
		DesktopArrangement arranged = _desktop;
		ToolWindowPosition state = arranged.PositionOf(name);
		PopupCell[] sides =
			new PopupCell[TheSides.Length];
		for (int index = 0; index < TheSides.Length; index++)
		{
			sides[index] = new PopupLine
			{
				Key = $"{TheMove}:{SideName(TheSides[index])}",
				Label = SideLabelOf(TheSides[index]),
				Checked = state.Side == TheSides[
					index],
			};
		}

		PopupCell[] modes =
			new PopupCell[TheModes.Length];
		for (int index = 0; index < TheModes.Length; index++)
		{
			modes[index] = new PopupLine
			{
				Key = $"{TheMode}:{TheModes[index]}",
				Label = ModeLabelOf(TheModes[index]),
				Checked = state.Mode == TheModes[index],
			};
		}

		List<PopupCell> cells = new()
		{
			new PopupLine
			{
				Key = TheMove,
				Label = Text["MainWindowFrame_MoveTo"],
				Children = sides,
			},
		};
		foreach (MainWindowToolWindow partner in SplitPartnersOf(arranged, name))
		{
			cells.Add(new PopupLine
			{
				Key = $"{TheSplit}:{partner.Name}",
				Label = Text["MainWindowFrame_SplitWith", partner.Title],
			});
		}

		cells.Add(new PopupLine
		{
			Key = TheMode,
			Label = Text["MainWindowFrame_Mode"],
			Children = modes,
		});
		// Maximize is offered only to open docked windows, matching ToggleMaximizedAsync.
		if (state is { IsOpen: true, Mode: ToolWindowMode.Docked })
		{
			// The shortcut shown here is only a label. PressAsync decides the actual key through
			// Keyboard.Maximizes.
			cells.Add(new PopupLine
			{
				Key = TheMaximize,
				Label = arranged.Maximized == name ? Text["MainWindowFrame_Restore"] : Text["MainWindowFrame_Maximize"],
				Shortcut = new KeyShortcut
				{
					Key = "'",
					Command = true,
					Shift = true,
				},
			});
		}

		// Hide is offered only to open windows, whatever their mode.
		if (state.IsOpen)
		{
			cells.Add(new PopupLine
			{
				Key = TheHide,
				Label = Text["MainWindowFrame_Hide"],
			});
		}

		return cells;
	}

	/// <summary>
	/// The tool windows on the same side a tool window can split with; when it is tiled itself, the ones
	/// already tiled are left out.
	/// </summary>
	private static List<MainWindowToolWindow> SplitPartnersOf(DesktopArrangement arranged, string name)
	{
		ToolWindowPosition state = arranged.PositionOf(name);
		bool tiled = state is
		             {
			             IsOpen: true,
			             Mode: ToolWindowMode.Docked,
			             Share: { },
		             };
		List<MainWindowToolWindow> partners = new();
		foreach (MainWindowToolWindow tool in arranged.ButtonsOn(state.Side))
		{
			if (tool.Name == name)
			{
				continue;
			}

			if (tiled)
			{
				ToolWindowPosition other = arranged.PositionOf(tool.Name);
				if (other is { IsOpen: true, Mode: ToolWindowMode.Docked } && other.Share is not null)
				{
					continue;
				}
			}

			partners.Add(tool);
		}

		return partners;
	}

	/// <summary>
	/// Any side other than Left and Right gets the bottom label.
	/// </summary>
	private string SideLabelOf(ToolWindowSide side) => side switch
	{
		ToolWindowSide.Left => Text["MainWindowFrame_MoveTo_Left"],
		ToolWindowSide.Right => Text["MainWindowFrame_MoveTo_Right"],
		_ => Text["MainWindowFrame_MoveTo_Bottom"],
	};

	/// <summary>
	/// Any mode other than Docked and Undocked gets the floating label.
	/// </summary>
	private string ModeLabelOf(ToolWindowMode mode) => mode switch
	{
		ToolWindowMode.Docked => Text["MainWindowFrame_Mode_Docked"],
		ToolWindowMode.Undocked => Text["MainWindowFrame_Mode_Undocked"],
		_ => Text["MainWindowFrame_Mode_Floating"],
	};


	/// <summary>
	/// The menu is closed and the focus target set before anything else. Keys are tried in order:
	/// moves, splits, modes, then maximize and hide. Unknown keys, and the parent keys "move" and
	/// "mode", do nothing.
	/// </summary>
	private Task ChooseAsync(string name, string key)
	{
		_menu = null;
		_focusAfterRender = name;
		StateHasChanged();
		WindowArrangement arrangement = _arrangement;
		DesktopArrangement arranged = _desktop;
		foreach (ToolWindowSide side in TheSides)
		{
			if (key != $"{TheMove}:{SideName(side)}")
			{
				continue;
			}

			// Moving to the current side does nothing. Otherwise any maximized window is restored
			// and the window is placed at the end of the target side: with two buttons on the
			// right, it goes in at index 2.
			return arranged.PositionOf(name).Side != side
				? ArrangeAsync(arrangement.WithMaximized(maximized: null).MovedTo(name, side, arranged.ButtonsOn(side).Count))
				: Task.CompletedTask;
		}

		if (key.StartsWith($"{TheSplit}:", StringComparison.Ordinal))
		{
			return ArrangeAsync(
				arrangement.WithMaximized(maximized: null).SplitWith(
					key[(TheSplit.Length + 1)..],
					name));
		}

		foreach (ToolWindowMode mode in TheModes)
		{
			if (key == $"{TheMode}:{mode}")
			{
				return ArrangeAsync(InMode(arrangement, name, mode));
			}
		}

		return key switch
		{
			TheMaximize => ToggleMaximizedAsync(name),
			TheHide => ArrangeAsync(
				Unmaximized(name).Hidden(name)),
			_ => Task.CompletedTask,
		};
	}

	/// <summary>Puts a tool window in a mode; a floating one keeps its bounds or is centred.</summary>
	private WindowArrangement InMode(WindowArrangement arrangement, string name, ToolWindowMode mode)
	{
		(int width, int height) = _desktop.Panes;
		// A window made floating keeps its saved bounds or is centred in the panes. Other modes go
		// to WindowArrangement.InMode unchanged.
		return mode == ToolWindowMode.Floating
			? arrangement.FloatingAt(
				name,
				_desktop.PositionOf(name).Bounds ?? ToolWindowBounds.CentredIn(width, height),
				width,
				height)
			: arrangement.InMode(name, mode);
	}

	/// <summary>
	/// The bar is recomputed through InvokeAsync, so the change runs on the component's dispatcher.
	/// The returned task is not awaited.
	/// </summary>
	private void Restate(DesktopWindowState state) => InvokeAsync(() =>
		{
			_bar?.Set(BarOf());
		});

	/// <summary>
	/// Draws the caption bar, banner and body. The body holds the left stripe and the panes, then
	/// the right stripe if the right side has buttons. The panes contain the top row with the left
	/// side, the centre, the right side and the undocked windows beside them, then the bottom side,
	/// the undocked windows under it and the floating layer. The status bar, menu and child content
	/// follow. Keys by tool name keep each window's component when the order changes.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		DesktopArrangement arranged = _desktop;

		// One pane fragment serves docked, undocked and floating windows alike. Its content is an
		// observed region over the window's view, so a pane's body re-renders when its view
		// changes.
		RenderFragment<MainWindowToolWindow> paneOf = tool => pane =>
		{
			pane.OpenComponent<MainWindowToolPane>(10);
			pane.AddComponentParameter(11, "Name", tool.Name);
			pane.AddComponentParameter(12, "OnPress", _press);
			pane.AddComponentParameter(13, "OnEnter", _enter);
			pane.AddComponentParameter(14, "ChildContent", (RenderFragment)(content =>
			{
				content.OpenComponent<ObservedRegion<ToolWindowView>>(15);
				content.AddComponentParameter(16, "State", ViewOf(tool.Name));
				content.AddComponentParameter(17, "Delay", TimeSpan.Zero);
				content.AddComponentParameter(18, "ChildContent", _toolContent);
				content.CloseComponent();
			}));
			pane.SetKey(tool.Name);
			pane.CloseComponent();
		};

		RenderFragment<MainWindowToolWindow> stacked = tool => content => content.AddContent(37, paneOf(tool));

		RenderFragment<ToolWindowSide> sideOf = side => content =>
		{
			// A side with no open docked window draws nothing, neither its element nor its stack.
			IReadOnlyList<MainWindowToolWindow> docked = arranged.DockedOpenOn(side);
			if (docked is not { Count: > 0 })
			{
				return;
			}

			content.OpenElement(19, "div");
			content.AddAttribute(20, "id", SideId(side));
			content.AddAttribute(
				21,
				"class",
				$"main-window-side main-window-side-{SideName(side)} {(arranged.IsMaximizedOn(side) ? "main-window-side-maximized" : null)}");
			content.AddAttribute(22, "style", SideStyle(side));
			// When the value is false, Blazor omits this boolean attribute.
			content.AddAttribute(23, "hidden", arranged.IsHiddenBySide(side));
			content.AddAttribute(24, Scoped);
			content.OpenComponent<ToolWindowStack<MainWindowToolWindow>>(25);
			content.AddComponentParameter(26, "Items", docked);
			// The bottom stack lays its panes out horizontally and the side stacks vertically. The
			// side's splitter below uses the opposite orientation.
			content.AddComponentParameter(
				27,
				"Orientation",
				side == ToolWindowSide.Bottom ? SplitterOrientation.Horizontal : SplitterOrientation.Vertical);
			content.AddComponentParameter(28, "Shares", arranged.SharesOn(side));
			content.AddComponentParameter(29, "Limits", arranged.SplitsOn(side));
			content.AddComponentParameter(30, "IdOf", _idOfTool);
			content.AddComponentParameter(31, "LabelOf", _labelOfSplit);
			content.AddComponentParameter(32, "Variable", ToolWindowSize);
			// While a window is maximized the stacks of the other sides are hidden as a whole; the
			// maximized window's own view is not hidden.
			content.AddComponentParameter(33, "Hidden", arranged.IsHiddenBySide(side));
			content.AddComponentParameter(
				34,
				"OnResize",
				EventCallback.Factory.Create<ItemResized<MainWindowToolWindow>>(this, resized => ResizeTheShare(side, resized)));
			content.AddComponentParameter(
				35,
				"OnAreaResize",
				EventCallback.Factory.Create<int>(this, length => TakeTheLength(side, length)));
			content.AddComponentParameter(36, "ChildContent", stacked);
			content.CloseComponent();
			content.CloseElement();
		};

		RenderFragment<ToolWindowSide> splitterOf = side => content =>
		{
			content.OpenComponent<Splitter>(39);
			content.AddComponentParameter(
				40,
				"Orientation",
				side == ToolWindowSide.Bottom ? SplitterOrientation.Vertical : SplitterOrientation.Horizontal);
			content.AddComponentParameter(41, "Side", side == ToolWindowSide.Left ? SplitterSide.Start : SplitterSide.End);
			// The splitter is hidden when its side has no open docked window or while any window
			// is maximized.
			content.AddComponentParameter(
				42,
				"Hidden",
				arranged.DockedOpenOn(side).Count == 0 || arranged.Maximized != null);
			content.AddComponentParameter(43, "Size", arranged.SizeOn(side));
			content.AddComponentParameter(44, "Limits", SplitterLimitsOn(side));
			content.AddComponentParameter(45, "Controls", SideId(side));
			content.AddComponentParameter(46, "Variable", ToolWindowSize);
			content.AddComponentParameter(47, "Label", ResizeLabelOf(side));
			content.AddComponentParameter(48, "OnResize", EventCallback.Factory.Create<int>(this, size => ResizeAsync(side, size)));
			content.AddComponentParameter(49, "OnAreaResize", EventCallback.Factory.Create<int>(this, area => Measure(side, area)));
			content.CloseComponent();
		};

		RenderFragment<MainWindowToolWindow> undockedOf = tool => content =>
		{
			content.OpenElement(51, "div");
			content.AddAttribute(52, "class", UndockedClassOf(tool.Name));
			content.AddAttribute(53, "style", UndockedStyle(tool.Name));
			// Undocked windows are hidden while any window is maximized, like the centre and the
			// floating windows.
			content.AddAttribute(54, "hidden", arranged.Maximized != null);
			content.AddAttribute(55, Scoped);
			content.SetKey(tool.Name);
			content.AddContent(56, paneOf(tool));
			content.CloseElement();
		};

		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "main-window");
		builder.AddAttribute(2, "id", WindowId);
		builder.AddAttribute(3, Scoped);
		builder.OpenComponent<ObservedRegion<BarView>>(4);
		builder.AddComponentParameter(5, "State", _bar);
		builder.AddComponentParameter(6, "Delay", TimeSpan.Zero);
		builder.AddComponentParameter(7, "ChildContent", _barContent);
		builder.CloseComponent();
		builder.AddContent(9, Banner);

		builder.OpenElement(57, "div");
		builder.AddAttribute(58, "class", "main-window-body");
		builder.AddAttribute(59, Scoped);
		if (arranged is not null)
		{
			builder.OpenComponent<ObservedRegion<StripeView>>(60);
			builder.AddComponentParameter(61, "State", _stripe);
			builder.AddComponentParameter(62, "Delay", TimeSpan.Zero);
			builder.AddComponentParameter(63, "ChildContent", _stripeContent);
			builder.CloseComponent();

			builder.OpenElement(64, "div");
			builder.AddAttribute(65, "class", "main-window-panes");
			builder.AddAttribute(66, "style", PanesStyle);
			builder.AddAttribute(67, Scoped);

			builder.OpenElement(68, "div");
			builder.AddAttribute(69, "class", "main-window-top");
			builder.AddAttribute(70, "style", TopStyle);
			builder.AddAttribute(71, "hidden", arranged.IsTheTopHidden);
			builder.AddAttribute(72, Scoped);
			builder.AddContent(73, sideOf(ToolWindowSide.Left));
			builder.AddContent(75, splitterOf(ToolWindowSide.Left));

			builder.OpenComponent<MainWindowCentre>(77);
			// The editor's centre is hidden while any window is maximized, so the maximized window
			// fills the panes.
			builder.AddComponentParameter(78, "Hidden", arranged.Maximized != null);
			builder.AddComponentParameter(79, "OnEnter", _enter);
			builder.AddComponentParameter(80, "ChildContent", (RenderFragment)(centre =>
			{
				centre.OpenComponent<ObservedRegion<EditorView>>(81);
				centre.AddComponentParameter(82, "State", _editor);
				centre.AddComponentParameter(83, "Delay", TimeSpan.Zero);
				centre.AddComponentParameter(84, "ChildContent", _editorContent);
				centre.CloseComponent();
			}));
			builder.CloseComponent();

			builder.AddContent(86, sideOf(ToolWindowSide.Right));
			builder.AddContent(88, splitterOf(ToolWindowSide.Right));
			foreach (MainWindowToolWindow tool in arranged.UndockedOpenBeside)
			{
				builder.AddContent(89, undockedOf(tool));
			}

			builder.CloseElement();

			builder.AddContent(91, sideOf(ToolWindowSide.Bottom));
			builder.AddContent(93, splitterOf(ToolWindowSide.Bottom));
			foreach (MainWindowToolWindow tool in arranged.UndockedOpenUnder)
			{
				builder.AddContent(94, undockedOf(tool));
			}

			builder.OpenElement(95, "div");
			builder.AddAttribute(96, "class", "main-window-floating");
			builder.AddAttribute(97, Scoped);
			// Each floating window gets a wrapper keyed by its name. Its bounds are recomputed
			// from the layout on each render.
			foreach (MainWindowToolWindow tool in arranged.FloatingOpen)
			{
				builder.OpenElement(98, "div");
				builder.AddAttribute(99, "class", "main-window-floater");
				builder.AddAttribute(100, Scoped);
				builder.SetKey(tool.Name);
				builder.OpenComponent<FloatingToolWindow>(101);
				builder.AddComponentParameter(102, "Bounds", FloatingBoundsOf(tool.Name));
				builder.AddComponentParameter(103, "Hidden", arranged.Maximized != null);
				builder.AddComponentParameter(
					104,
					"OnPlace",
					EventCallback.Factory.Create<FloatingBounds>(this, bounds => PlaceAsync(tool.Name, bounds)));
				builder.AddComponentParameter(105, "OnAreaResize", EventCallback.Factory.Create<AreaSize>(this, Measure));
				builder.AddComponentParameter(106, "ChildContent", (RenderFragment)(content => content.AddContent(107, paneOf(tool))));
				builder.CloseComponent();
				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();

			// The right stripe is drawn only while the right side lists any button.
			if (arranged.ButtonsOn(ToolWindowSide.Right).Count > 0)
			{
				builder.OpenComponent<ObservedRegion<StripeView>>(108);
				builder.AddComponentParameter(109, "State", _rightStripe);
				builder.AddComponentParameter(110, "Delay", TimeSpan.Zero);
				builder.AddComponentParameter(111, "ChildContent", _rightStripeContent);
				builder.CloseComponent();
			}
		}

		builder.CloseElement();
		builder.AddContent(113, StatusBar);

		// The popup is drawn only while the layout still finds the named window. Otherwise _menu
		// stays set but nothing appears.
		if (_menu is { } menu && arranged?.Find(menu.Name) is { } chosen)
		{
			builder.OpenComponent<Popup>(114);
			builder.AddComponentParameter(115, "Cells", MenuOf(menu.Name));
			builder.AddComponentParameter(116, "Label", Text["MainWindowFrame_Menu", chosen.Title].Value);
			builder.AddComponentParameter(117, "Origin", menu.Origin);
			builder.AddComponentParameter(118, "OnChoose", EventCallback.Factory.Create<string>(this, key => ChooseAsync(menu.Name, key)));
			builder.AddComponentParameter(119, "OnClose", EventCallback.Factory.Create(this, CloseTheMenu));
			builder.CloseComponent();
		}

		builder.AddContent(120, ChildContent);
		builder.CloseElement();
	}

	/// <summary>
	/// Builds the bar, tool, stripe and editor fragments. Each takes its values from the view it is
	/// given rather than from the frame's fields.
	/// </summary>
	private void MakeTheRegions()
	{
		_barContent = bar => content =>
		{
			content.OpenComponent<MainToolbar>(121);
			// A dragged window passes the caption marker. Passing null adds no attribute.
			content.AddMultipleAttributes(122, bar.Dragged ? TheCaption : null);
			content.AddComponentParameter(123, "Before", (RenderFragment)(before =>
			{
				if (bar.DrawsThePicture)
				{
					before.OpenComponent<WindowControlsRoom>(124);
					before.AddComponentParameter(125, "ChildContent", (RenderFragment)(room =>
					{
						room.OpenComponent<MacOSTrafficLights>(126);
						room.CloseComponent();
					}));
					before.CloseComponent();
					return;
				}

				if (bar.LeavesTheRoom)
				{
					before.OpenComponent<WindowControlsRoom>(127);
					before.CloseComponent();
					return;
				}

				if (bar.DrawsTheButtons)
				{
					before.OpenComponent<WindowLogo>(128);
					before.AddComponentParameter(129, "Logo", bar.Logo);
					before.CloseComponent();
				}
			}));
			content.AddComponentParameter(130, "ChildContent", (RenderFragment)(start => start.AddContent(131, bar.Start)));
			content.AddComponentParameter(132, "End", (RenderFragment)(end =>
			{
				end.AddContent(133, bar.End);
				end.OpenComponent<SettingsMenu>(135);
				end.AddComponentParameter(136, "InHeader", true);
				end.AddComponentParameter(137, "Product", bar.Product);
				end.AddComponentParameter(138, "Logo", bar.Logo);
				end.AddComponentParameter(139, "Version", bar.Version);
				end.CloseComponent();
			}));
			content.AddComponentParameter(140, "After", (RenderFragment)(after =>
			{
				if (bar.DrawsTheButtons)
				{
					after.OpenComponent<WindowButtons>(141);
					after.CloseComponent();
				}
			}));
			content.CloseComponent();
		};

		_toolContent = view => content =>
		{
			content.OpenComponent<ToolWindow>(142);
			content.AddComponentParameter(143, "Id", view.Id);
			content.AddComponentParameter(144, "Size", view.Share);
			content.AddComponentParameter(145, "Title", view.Tool.Title);
			content.AddComponentParameter(146, "TitleHidden", view.Tool.TitleHidden);
			content.AddComponentParameter(147, "Placement", view.Placement);
			content.AddComponentParameter(148, "Hidden", view.Hidden);
			content.AddComponentParameter(149, "ScrollsItself", view.Tool.ScrollsItself);
			content.AddComponentParameter(150, "Tabs", view.Tool.Tabs);
			content.AddComponentParameter(151, "Actions", view.Tool.Actions);
			content.AddComponentParameter(152, "OnOptions", EventCallback.Factory.Create(this, () => OpenTheOptions(view.Tool.Name)));
			content.AddComponentParameter(153, "OnHide", EventCallback.Factory.Create(this, () => HideAsync(view.Tool.Name)));
			content.AddComponentParameter(
				154,
				"OnHeaderDoubleClick",
				EventCallback.Factory.Create(this, () => MaximizeByTheHeaderAsync(view.Tool.Name)));
			content.AddComponentParameter(155, "OnEscape", EventCallback.Factory.Create(this, () => RestoreAsync(view.Tool.Name)));
			content.AddComponentParameter(156, "ChildContent", (RenderFragment)(body => body.AddContent(157, view.Tool.Content)));
			// Keeps the drawn window's component under its name, so OnAfterRenderAsync can move
			// the focus to its options button.
			content.AddComponentReferenceCapture(158, value => _windows[view.Tool.Name] = (ToolWindow)value);
			content.CloseComponent();
		};

		_stripeContent = stripe => content =>
		{
			content.OpenComponent<VerticalStripe>(159);
			content.AddComponentParameter(160, "Label", Text["MainWindowFrame_Stripe"].Value);
			content.AddComponentParameter(161, "ChildContent", (RenderFragment)(top =>
			{
				foreach (StripeButtonView button in stripe.Top)
				{
					top.AddContent(162, ButtonOf(button));
				}
			}));
			content.AddComponentParameter(163, "Bottom", (RenderFragment)(bottom =>
			{
				foreach (StripeButtonView button in stripe.Bottom)
				{
					bottom.AddContent(164, ButtonOf(button));
				}
			}));
			content.CloseComponent();
		};

		_rightStripeContent = stripe => content =>
		{
			content.OpenComponent<VerticalStripe>(165);
			content.AddComponentParameter(166, "Label", Text["MainWindowFrame_StripeRight"].Value);
			content.AddComponentParameter(167, "Side", StripeSide.Right);
			content.AddComponentParameter(168, "ChildContent", (RenderFragment)(top =>
			{
				foreach (StripeButtonView button in stripe.Top)
				{
					top.AddContent(169, ButtonOf(button));
				}
			}));
			content.CloseComponent();
		};

		// The editor fragment is called with the arrangement stored in the view, so it sees the
		// arrangement that view was made for.
		_editorContent = view => view.Editor(view.Arrangement);
	}

	/// <summary>
	/// Clicking the button toggles its window, and its menu event opens the options at the pointer.
	/// The captured reference lets FocusStripeButtonAsync and OnAfterRenderAsync reach the button.
	/// </summary>
	private RenderFragment ButtonOf(StripeButtonView button) => content =>
	{
		content.OpenComponent<StripeButton>(170);
		content.AddComponentParameter(171, "Key", button.Tool.Name);
		content.AddComponentParameter(172, "Icon", button.Tool.Icon);
		content.AddComponentParameter(173, "Label", button.Tool.Title);
		content.AddComponentParameter(174, "Selected", button.Selected);
		content.AddComponentParameter(175, "Badge", button.Tool.Badge);
		content.AddComponentParameter(176, "BadgeLabel", button.Tool.BadgeLabel);
		content.AddComponentParameter(177, "TooltipPlacement", button.Placement);
		content.AddComponentParameter(178, "OnClick", EventCallback.Factory.Create(this, () => ToggleAsync(button.Tool.Name)));
		content.AddComponentParameter(
			179,
			"OnMenu",
			EventCallback.Factory.Create<MouseEventArgs>(this, pointer => OpenTheMenuAt(button.Tool.Name, pointer)));
		content.SetKey(button.Tool.Name);
		content.AddComponentReferenceCapture(180, value => _buttons[button.Tool.Name] = (StripeButton)value);
		content.CloseComponent();
	};

	/// <summary>
	/// Equality compares the fragments by reference, so a new fragment instance counts as a change.
	/// The hash uses a subset of the compared fields, which keeps equal values hashing alike.
	/// </summary>
	private sealed record BarView
	{
		public required bool Dragged { get; init; }
		public required bool LeavesTheRoom { get; init; }
		public required bool DrawsThePicture { get; init; }
		public required bool DrawsTheButtons { get; init; }
		public required RenderFragment Start { get; init; }
		public required RenderFragment End { get; init; }
		public required string Product { get; init; }
		public required string Logo { get; init; }
		public required string Version { get; init; }

		public bool Equals(BarView other) =>
			other is not null &&
			Dragged == other.Dragged &&
			LeavesTheRoom == other.LeavesTheRoom &&
			DrawsThePicture == other.DrawsThePicture &&
			DrawsTheButtons == other.DrawsTheButtons &&
			ReferenceEquals(Start, other.Start) &&
			ReferenceEquals(End, other.End) &&
			Product == other.Product &&
			Logo == other.Logo &&
			Version == other.Version;

		public override int GetHashCode() => HashCode.Combine(Dragged, LeavesTheRoom, Product, Logo);
	}

	/// <summary>
	/// Equality compares both lists element by element with the button records' equality. The hash
	/// uses only the counts.
	/// </summary>
	private sealed record StripeView(
		IReadOnlyList<StripeButtonView> Top, IReadOnlyList<StripeButtonView> Bottom)
	{
		/// <summary>
		/// The starting value of both stripe holders before the first Resolve.
		/// </summary>
		public static readonly StripeView Empty = new([], []);

		public bool Equals(StripeView other) =>
			other is not null && Top.SequenceEqual(other.Top) && Bottom.SequenceEqual(other.Bottom);

		public override int GetHashCode() => HashCode.Combine(Top.Count, Bottom.Count);
	}

	private sealed record StripeButtonView(
		MainWindowToolWindow Tool, bool Selected, TooltipPlacement Placement);

	/// <summary>
	/// Equality compares the tool field by field and its fragments by reference, rather than
	/// relying on the tool's own equality. The hash uses only the view's own fields.
	/// </summary>
	private sealed record ToolWindowView(
		MainWindowToolWindow Tool, string Id, int? Share, ToolWindowPlacement Placement, bool Hidden)
	{
		public bool Equals(ToolWindowView other) =>
			other is not null &&
			Id == other.Id &&
			Share == other.Share &&
			Placement == other.Placement &&
			Hidden == other.Hidden &&
			Tool.Name == other.Tool.Name &&
			Tool.Title == other.Tool.Title &&
			Tool.TitleHidden == other.Tool.TitleHidden &&
			Tool.Icon == other.Tool.Icon &&
			Tool.ScrollsItself == other.Tool.ScrollsItself &&
			Tool.Badge == other.Tool.Badge &&
			Tool.BadgeLabel == other.Tool.BadgeLabel &&
			ReferenceEquals(Tool.Content, other.Tool.Content) &&
			ReferenceEquals(Tool.Tabs, other.Tool.Tabs) &&
			ReferenceEquals(Tool.Actions, other.Tool.Actions);

		public override int GetHashCode() => HashCode.Combine(Id, Share, Placement, Hidden);
	}

	/// <summary>
	/// Pairs an arrangement with the editor fragment drawn for it. The default record equality is
	/// not used by the editor's holder, which gets Comparer instead.
	/// </summary>
	private sealed record EditorView(
		WindowArrangement Arrangement,
		RenderFragment<WindowArrangement> Editor)
	{
		/// <summary>Tells two editor values apart only by their render fragment and what the arrangement
		/// means for the program.</summary>
		public static readonly IEqualityComparer<EditorView> Comparer = new SameEditor();

		private sealed class SameEditor : IEqualityComparer<EditorView>
		{
			public bool Equals(EditorView one, EditorView other) => ReferenceEquals(one, other) ||
			                                                      (one is not null && other is not null &&
			                                                       ReferenceEquals(one.Editor, other.Editor) && DesktopArrangement.SameForTheApp(
				                                                       one.Arrangement,
				                                                       other.Arrangement));

			/// <summary>
			/// Hashes only the fragment, which equal values share because Equals requires the same
			/// fragment instance.
			/// </summary>
			public int GetHashCode(EditorView view) => view.Editor.GetHashCode();
		}
	}
}
