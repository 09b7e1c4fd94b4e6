using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Jalronor.Sdk.Ui;

namespace Jalronor.Sdk.Desktop.Ui.Screens.App;

// Tells the script module once per navigation that a new screen has arrived;
// a render of the same page with the same route values is no arrival.
public sealed class ArrivalFocus : ComponentBase, IAsyncDisposable
{
	public const string Script = "./_content/Jalronor.Sdk.Desktop.Ui/Screens/App/ArrivalFocus.razor.js";

	[Parameter, EditorRequired]
	public required RouteData RouteData { get; set; }

	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	/// <summary>
	/// Filled by the element capture in BuildRenderTree; valid only after the first render, which
	/// is why it is used in OnAfterRenderAsync.
	/// </summary>
	private ElementReference _routes;
	private IJSObjectReference? _module;
	private Task<IJSObjectReference>? _import;
	private Type? _screen;
	private IReadOnlyDictionary<string, object?>? _values;
	private bool _arriving;
	private bool _disposed;

	[Inject]
	private IJSRuntime Scripts {
		get;
		set;
	} = null!;

	[CascadingParameter]
	private FirstScreen? FirstScreen { get; set; }

	/// <summary>
	/// Marks disposal first so a module import still pending in OnAfterRenderAsync releases the
	/// module itself instead of using it.
	/// </summary>
	public async ValueTask DisposeAsync()
	{
		_disposed = true;
		await ScriptModules.LetGoAsync(_module, null);
	}

	protected override void OnParametersSet()
	{
		ArgumentNullException.ThrowIfNull(RouteData);
		// Route values are compared by entry, not by reference, because each navigation can bring
		// a new dictionary with the same contents.
		if (_screen == RouteData.PageType && _values is not null && SameValues(_values, RouteData.RouteValues))
		{
			return;
		}

		_screen = RouteData.PageType;
		_values = RouteData.RouteValues;
		_arriving = true;
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (!_arriving)
		{
			return;
		}
		// Cleared before any await so a render during the import does not report the same arrival
		// twice.
		_arriving = false;
		FirstScreen?.Arrive();

		try
		{
			// Imported once, on the first arrival, and reused for later ones, even those that come
			// while it is imported.
			_module ??= await (_import ??= Scripts.InvokeAsync<IJSObjectReference>("import", Script).AsTask());

			// Disposed while the module was loading: let it go at once.
			if (_disposed)
			{
				await ScriptModules.LetGoAsync(_module, null);
				return;
			}

			await _module.InvokeVoidAsync("arrive", _routes);
		}
		catch (JSDisconnectedException)
		{
		}
		catch (JSException) when (_disposed)
		{
		}
	}

	private static bool SameValues(IReadOnlyDictionary<string, object?> before, IReadOnlyDictionary<string, object?> now)
	{
		if (before.Count != now.Count)
		{
			return false;
		}

		foreach (var (route, value) in before)
		{
			// Object.Equals is used so boxed values such as ints compare by value.
			if (!now.TryGetValue(route, out var current) || !Equals(value, current))
			{
				return false;
			}
		}

		return true;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
builder.OpenElement(0, "div");
builder.AddAttribute(1, "class", "arrival-focus");
builder.AddAttribute(2, "b-zps9cp9gvr");
builder.AddElementReferenceCapture(3, (element) => { _routes = element; });
builder.AddContent(4, ChildContent);
builder.CloseElement();
	}
}
