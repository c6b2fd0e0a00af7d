// Stand-in for the framework's Blazor theming module: the menu manager, local storage, the current
// user, the router's extra assemblies, the message and notification services of the page UI, the
// validation message localizer, page toolbar contributors, and the localization it builds on.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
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
            context.Services.AddScoped<IUiMessageService, UiMessageService>();
            context.Services.AddScoped<IUiNotificationService, UiNotificationService>();
            context.Services.AddTransient(typeof(AbpBlazorMessageLocalizerHelper<>));
            context.Services.AddTransient<IReadOnlyList<IPageToolbarContributor>>(
                sp => sp.GetServices<IPageToolbarContributor>().ToList());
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
