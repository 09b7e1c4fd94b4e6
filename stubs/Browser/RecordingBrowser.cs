// Stand-in for the system's browser, which the native shell opens and a browser host has none of:
// each address the program asks to open is kept in a list and logged, and nothing is opened.
using Jalronor.Sdk.Desktop.Links;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Stubs.Browser;

/// <summary>Keeps the addresses the program asked to open in the browser, in order.</summary>
public sealed class RecordingBrowser(ILogger<RecordingBrowser>? logger = null) : IExternalLinks
{
    private readonly List<Uri> _opened = [];

    /// <summary>The addresses asked for so far.</summary>
    public IReadOnlyList<Uri> Opened
    {
        get
        {
            lock (_opened) return [.. _opened];
        }
    }

    public Task OpenAsync(Uri address, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(address);
        lock (_opened) _opened.Add(address);
        logger?.LogInformation("The browser would open {Address}", address);
        return Task.CompletedTask;
    }
}
