/*
 * Renders UnhandledErrorBoundary around content that fails and checks what replaces it. The
 * failure must reach OnError, and the notice must show the log file path, a reveal-log action and
 * a reload action, but no restart. The primary constructor sets Stubs:LogFile so that the notice
 * has a known path to show. The second test writes an invalid projects file so the Welcome screen
 * fails on first render, as it would behind ArrivalFocus, and checks that the arrival focus lands
 * on the notice's reload action.
 */
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Errors;

public sealed class UnhandledErrorBoundaryTests() : ExampleContext(new Dictionary<string, string?> { ["Stubs:LogFile"] = "/tmp/example.log" })
{
    [Fact]
    public void AScreenThatFailsIsReportedAndReplacedByTheNoticeWithTheLog()
    {
        // Collects what the boundary reports; exactly one InvalidOperationException, from Failing,
        // is expected.
        var reported = new List<Exception>();

        var boundary = Render<UnhandledErrorBoundary>(parameters => parameters
            .Add(p => p.OnError, reported.Add)
            .AddChildContent<Failing>());

        Assert.IsType<InvalidOperationException>(Assert.Single(reported));
        // The log path is waited for, while the rest of the notice is checked directly.
        boundary.WaitForAssertion(() => Assert.Equal("/tmp/example.log", boundary.Find("[data-log-path]").TextContent));
        Assert.Equal("Something went wrong", boundary.Find(".alert-title").TextContent);
        Assert.Equal("DesktopFileSaving_ShowInFolder", boundary.Find("[data-action=reveal-log]").GetAttribute("data-message"));
        Assert.Single(boundary.FindAll("[data-action=reload]"));
        Assert.Empty(boundary.FindAll("[data-action=restart]"));
    }

    [Fact]
    public void AFirstScreenThatFailsLeavesTheArrivalFocusInTheNoticesAlert()
    {
        // Invalid JSON in the projects file is what makes the Welcome screen fail.
        File.WriteAllText(Path.Combine(DataFolder, ProjectsStore.FileName), "{ broken");

        // Drawn as DesktopApp draws a route, behind the gate.
        var routes = Render<ArrivalFocus>(parameters => parameters
            .Add(p => p.RouteData, new RouteData(typeof(Example.Components.Pages.Welcome), new Dictionary<string, object?>()))
            .AddChildContent<UnhandledErrorBoundary>(boundary => boundary
                .Add(p => p.OnError, _ => { })
                .AddChildContent<Example.Components.Pages.Welcome>()));

        // The element marked data-arrival-focus inside the alert must be the reload button.
        routes.WaitForAssertion(() => Assert.Equal("reload", routes.Find(".alert [data-arrival-focus]").GetAttribute("data-action")));
    }

    private sealed class Failing : ComponentBase
    {
        /// <summary>
        /// Throws during initialization, so the failure happens inside the boundary's first render.
        /// </summary>
        protected override void OnInitialized() => throw new InvalidOperationException("The screen fell.");
    }
}
