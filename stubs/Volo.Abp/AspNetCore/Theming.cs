// Stand-in for the framework's Blazor theming module: the menu manager, local storage, the current
// user, the router's extra assemblies and the localization it builds on.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.Abp.UI.Navigation;
using Volo.Abp.Users;

namespace Volo.Abp.AspNetCore.Components.Web.Theming
{
    [DependsOn(typeof(AbpLocalizationModule))]
    public class AbpAspNetCoreComponentsWebThemingModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddTransient<IMenuManager, MenuManager>();
            context.Services.AddScoped<ILocalStorageService, LocalStorageService>();
            context.Services.AddTransient<ICurrentUser, CurrentUser>();
        }
    }
}

namespace Volo.Abp.AspNetCore.Components.Web.Theming.Routing
{
    public class AbpRouterOptions
    {
        public List<Assembly> AdditionalAssemblies { get; } = new();
    }
}
