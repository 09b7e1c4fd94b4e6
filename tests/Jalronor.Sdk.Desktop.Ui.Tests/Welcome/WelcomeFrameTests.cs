/*
 * Tests the welcome frame's search, its Ctrl+N and Ctrl+F keys, its delayed loader, and how its
 * icon addresses are built. Time comes from a FakeTimeProvider registered as the TimeProvider
 * singleton, so the loader's timing moves only when a test advances the clock. The loader test
 * steps the clock one millisecond short of LoaderDelay and then onto it, then checks that the
 * loader stays up for LoaderMinimum after loading ends.
 */
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Screens.Welcome;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Time.Testing;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Welcome;

public sealed class WelcomeFrameTests : ExampleContext
{
    /// <summary>
    /// Static, so every test in the class shares this clock; tests only advance it by set amounts
    /// and never rely on its absolute time.
    /// </summary>
    private static readonly FakeTimeProvider Clock = new();

    public WelcomeFrameTests() : base(services: services => services.AddSingleton<TimeProvider>(Clock))
    {
    }

    [Fact]
    public void Searches_takes_the_New_shortcut_and_shows_the_loading_after_its_delay_for_its_minimum()
    {
        List<string> searched = [];
        int created = 0;
        IRenderedComponent<WelcomeFrame> frame = Render<WelcomeFrame>(ps => ps
            .Add(p => p.Product, "Example")
            .Add(p => p.Logo, "logo.svg")
            .Add(p => p.SearchLabel, "Search projects")
            .Add(p => p.SearchChanged, searched.Add)
            .Add(p => p.OnNew, () => created++)
            .Add(p => p.Loading, true)
            .Add(p => p.LoadingText, "Reading"));

        frame.Find("input[type=search]").Input("alp");
        Assert.Equal("alp", Assert.Single(searched));

        frame.Find(".welcome").KeyDown(new KeyboardEventArgs { Key = "n", CtrlKey = true });
        // Ctrl+N is pressed both on the page and on its overlay layer but counted once, so only
        // one of the two targets acts on it.
        frame.Find(".welcome-overlays").KeyDown(new KeyboardEventArgs { Key = "n", CtrlKey = true });
        Assert.Equal(1, created);

        // At LoaderDelay minus 1 ms nothing is shown; the further 1 ms brings the clock exactly to
        // the delay and the loader appears.
        Clock.Advance(WelcomeFrame.LoaderDelay - TimeSpan.FromMilliseconds(1));
        Assert.Empty(frame.FindAll(".welcome-loading"));
        Clock.Advance(TimeSpan.FromMilliseconds(1));
        frame.WaitForAssertion(() => Assert.Equal("Reading", frame.Find(".welcome-loading [role=status]").TextContent));

        // Loading ends here, but the loader must stay up until LoaderMinimum has passed, and only
        // then give way to the body.
        frame.Render(ps => ps
            .Add(p => p.Loading, false)
            .Add(p => p.Body, (RenderFragment)(b => b.AddMarkupContent(0, "<p class=\"loaded\">Loaded</p>"))));
        Assert.Single(frame.FindAll(".welcome-loading"));
        Clock.Advance(WelcomeFrame.LoaderMinimum);
        frame.WaitForAssertion(() => Assert.Single(frame.FindAll("p.loaded")));
        Assert.Empty(frame.FindAll(".welcome-loading"));
    }

    [Fact]
    public async Task The_welcome_pages_first_load_shows_the_loader_and_its_words_in_the_lists_place()
    {
        // The projects store is held, so the page's first load waits.
        using ManualResetEventSlim held = new(), done = new();
        // The store's change runs on another thread and blocks inside its callback; waiting on
        // held makes sure the store is taken before the page renders.
        Task holding = Task.Run(() => Services.GetRequiredService<ProjectsStore>()
            .ChangeAsync(kept => { held.Set(); done.Wait(); return kept; }, CancellationToken.None));
        held.Wait();

        IRenderedComponent<Example.Components.Pages.Welcome> page = Render<Example.Components.Pages.Welcome>();
        Clock.Advance(WelcomeFrame.LoaderDelay);

        page.WaitForAssertion(() => Assert.Equal("Reading the projects…", page.Find(".welcome-loading [role=status]").TextContent));
        // Releasing the store and awaiting the change lets the held call finish, so it is not left
        // running when the test ends.
        done.Set();
        await holding;
    }

    private IRenderedComponent<WelcomeFrame> RenderTheFrame() => Render<WelcomeFrame>(ps => ps
        .Add(p => p.Product, "Example").Add(p => p.Logo, "logo.svg").Add(p => p.SearchLabel, "Search projects"));

    [Fact]
    public void Its_icons_are_addressed_from_the_app_base_whatever_the_page()
    {
        NavigationManager navigation = Services.GetRequiredService<NavigationManager>();
        // After navigating to a nested page the icon address must still start from BaseUri, which
        // a relative path would not.
        navigation.NavigateTo("projects/alpha");
        Assert.Contains($"url('{navigation.BaseUri}_content/Jalronor.Sdk/icons/general/search.svg')",
            RenderTheFrame().Find(".search-field .icon").GetAttribute("style"));
    }

    [Fact]
    public async Task Ctrl_F_selects_the_search_through_its_script()
    {
        // Ctrl+F must call select in the SearchField's script module rather than focusing the
        // input some other way.
        BunitJSModuleInterop search = JSInterop.SetupModule(SearchField.Script);
        await RenderTheFrame().Find(".welcome").KeyDownAsync(new KeyboardEventArgs { Key = "f", CtrlKey = true });
        search.VerifyInvoke("select");
    }
}
