using Jalronor.Sdk.Desktop.Ui.Example;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests;

/// <summary>
/// A bUnit context with the services the example composes, its data folder in a fresh temporary
/// folder, and the page's scripts answering nothing.
/// </summary>
public class ExampleContext : BunitContext
{
    /// <param name="services">Services registered before the example's, which then keeps them (a clock, say).</param>
    public ExampleContext(IReadOnlyDictionary<string, string?>? settings = null, Action<IServiceCollection>? services = null)
    {
        DataFolder = Directory.CreateTempSubdirectory("jalronor-tests-").FullName;
        Configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Desktop:DataFolder"] = DataFolder })
            .AddInMemoryCollection(settings ?? new Dictionary<string, string?>())
            .Build();
        Services.AddSingleton<IConfiguration>(Configuration);
        services?.Invoke(Services);
        Services.AddExample(Configuration);
        JSInterop.Mode = JSRuntimeMode.Loose;
        // As the example renders: interactive, on the server.
        Renderer.SetRendererInfo(new RendererInfo("Server", isInteractive: true));
    }

    public string DataFolder { get; }

    /// <summary>
    /// Waits, up to five seconds, until <paramref name="check"/> holds for what a job kept in the
    /// background after its screen had answered.
    /// </summary>
    public static async Task<bool> KeptAsync(Func<Task<bool>> check)
    {
        for (var tries = 0; tries < 50; tries++, await Task.Delay(100))
        {
            if (await check())
            {
                return true;
            }
        }

        return false;
    }

    public IConfiguration Configuration { get; }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing && Directory.Exists(DataFolder))
        {
            Directory.Delete(DataFolder, recursive: true);
        }
    }
}
