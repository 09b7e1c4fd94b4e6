namespace Jalronor.Sdk.Ui;

/// <summary>
/// The renderer's context, taken when created inside a component's own call; tells whether code
/// runs on it now.
/// </summary>
public sealed class RendererThread
{
    private readonly SynchronizationContext? _context = SynchronizationContext.Current;

    public bool IsCurrent => _context is not null && ReferenceEquals(SynchronizationContext.Current, _context);
}
