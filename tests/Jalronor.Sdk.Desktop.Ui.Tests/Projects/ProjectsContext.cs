using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Projects;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Projects;

/// <summary>The example's composition, with the projects the tests of the project list start from.</summary>
public abstract class ProjectsContext : ExampleContext
{
    protected ProjectsContext()
    {
        // The machine the tests share may be slow: the waits for a pause in typing or a load are given room.
        DefaultWaitTimeout = TimeSpan.FromSeconds(5);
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
}
