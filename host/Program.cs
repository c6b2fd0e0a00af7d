// The host application's part, and no more: runs the module, signs in the local user with every
// AIManagement permission, and serves the module's pages as an interactive server Blazor app.
using Host.Components;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.AspNetCore.Components.Web.Theming.Routing;
using Volo.Abp.Users;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.Permissions;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework's scripts (blazor.web.js) from the build output in every environment, not only Development.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddApplication<AIManagementBlazorModule>();
builder.Services.Configure<LocalUserOptions>(options => options.GrantedPermissions.UnionWith(AIManagementPermissions.GetAll()));
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
// The Bootstrap and Font Awesome stylesheets that the module's markup is written for, from the npm install step.
var lib = Path.Combine(builder.Environment.ContentRootPath, "..", "node_modules");
if (Directory.Exists(lib))
{
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetFullPath(lib)), RequestPath = "/lib" });
}

app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(app.Services.GetRequiredService<IOptions<AbpRouterOptions>>().Value.AdditionalAssemblies.ToArray());
app.Run();
