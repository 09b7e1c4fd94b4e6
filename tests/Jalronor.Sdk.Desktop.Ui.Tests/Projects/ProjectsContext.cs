using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Example;
using Jalronor.Sdk.Ui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Projects;

/// <summary>The library as the example composes it, its data folder a fresh one of the test's own.</summary>
public abstract class ProjectsContext : BunitContext
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "jalronor-tests-" + Guid.NewGuid().ToString("N"));

    protected ProjectsContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        IConfiguration configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Desktop:DataFolder"] = _folder })
            .Build();
        Services.AddExample(configuration);
        Services.TryAddSingleton(new Keyboard(isMac: false));
    }

    protected IDispatcher Dispatcher => Services.GetRequiredService<IDispatcher>();

    /// <summary>Stores three projects, "Alpha" in the folder "work", "Beta" a favourite; answers their ids.</summary>
    protected async Task<string[]> StoreProjectsAsync()
    {
        string[] ids = new string[3];
        int at = 0;
        foreach (string name in new[] { "Alpha", "Beta", "Gamma" })
        {
            ids[at++] = (await Dispatcher.SendAsync(new AddProject(name))).Id;
        }

        Assert.Null(await Dispatcher.SendAsync(new CreateProjectFolder("work", [ids[0]])));
        await Dispatcher.SendAsync(new FavorProjects([ids[1]], true));
        return ids;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (Directory.Exists(_folder))
        {
            Directory.Delete(_folder, recursive: true);
        }
    }
}
