using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Screens.App;

// The only work a render needs done AFTER it lands: a page asks (`Ask`), this
// renders once more, and exactly one run follows that render.
internal sealed class AfterDrawing : ComponentBase
{
	/// <summary>
	/// Holds only the latest request; a second Ask before the render replaces the first, which then
	/// never runs.
	/// </summary>
	private Func<Task>? _asked;

	public void Ask(Func<Task> run)
	{
		ArgumentNullException.ThrowIfNull(run);
		_asked = run;
		// InvokeAsync lets Ask be called off the renderer's thread.
		_ = InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Skips renders nobody asked for, so OnAfterRenderAsync finds _asked empty after them.
	/// </summary>
	protected override bool ShouldRender()
		=> _asked is not null;

	protected override Task OnAfterRenderAsync(bool firstRender)
	{
		// Cleared before running so that a run which asks again is kept for the next render rather
		// than wiped.
		var run = _asked;
		_asked = null;
		return run?.Invoke() ?? Task.CompletedTask;
	}
}
