using Jalronor.Sdk.Desktop.Ui.Example;
using Jalronor.Sdk.Desktop.Ui.Example.Components;
using Microsoft.AspNetCore.Http.HttpResults;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
// The library's scripts and styles are served from the projects it is built from, in every environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddExample(builder.Configuration);

WebApplication app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(Jalronor.Sdk.Desktop.Ui.Screens.App.DesktopApp).Assembly);
// An address no page answers is drawn by the app all the same: its router shows the library's
// not-found screen with that address.
app.MapFallback(() => new RazorComponentResult<App>());
app.Run();
