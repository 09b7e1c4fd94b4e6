using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui;

/// <summary>Lets go of the script modules a component imported.</summary>
public static class ScriptModules
{
    /// <summary>
    /// Calls <paramref name="release"/> with <paramref name="args"/> when given, then disposes the
    /// module; nothing for null, and nothing thrown once the page is gone.
    /// </summary>
    public static async ValueTask LetGoAsync(this IJSObjectReference? module, string? release = null, params object?[] args)
    {
        if (module is null)
        {
            return;
        }

        try
        {
            if (release is not null)
            {
                await module.InvokeVoidAsync(release, args);
            }

            await module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
        catch (TaskCanceledException)
        {
        }
    }
}
