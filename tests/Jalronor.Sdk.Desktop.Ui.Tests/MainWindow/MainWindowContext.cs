using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Ui.Example;
using Jalronor.Sdk.Ui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Ui.Tests.MainWindow;

/// <summary>The library as the example composes it, its data folder a fresh one of the test's own.</summary>
public abstract class MainWindowContext : BunitContext
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "jalronor-tests-" + Guid.NewGuid().ToString("N"));

    protected MainWindowContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        IConfiguration configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Desktop:DataFolder"] = _folder })
            .Build();
        Services.AddExample(configuration);
        Services.TryAddSingleton(new Keyboard(isMac: false));
    }

    protected IDispatcher Dispatcher => Services.GetRequiredService<IDispatcher>();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (Directory.Exists(_folder))
        {
            Directory.Delete(_folder, recursive: true);
        }
    }
}
