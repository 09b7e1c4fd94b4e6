using Jalronor.Sdk.Desktop.Ui.Example;
using Jalronor.Sdk.Desktop.Ui.Example.Components;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
// The library's scripts and styles are served from the projects it is built from, in every environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddExample(builder.Configuration);

WebApplication app = builder.Build();
// An address no page answers is shown the library's not-found screen.
app.UseStatusCodePagesWithReExecute("/not-found", createScopeForStatusCodePages: true);
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(Jalronor.Sdk.Desktop.Ui.Screens.App.DesktopApp).Assembly);
app.Run();
