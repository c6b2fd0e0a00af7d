/*
 * Registers the AI management Blazor UI with the host application. It sets up a Mapperly object
 * mapper for this module, adds a main-menu contributor, makes this assembly's routable components
 * visible to the router, and extends the module's localization resource with the shared UI
 * strings.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.AspNetCore.Components.Web.Theming;
using Volo.Abp.AspNetCore.Components.Web.Theming.Routing;
using Volo.Abp.Localization;
using Volo.Abp.Mapperly;
using Volo.Abp.Modularity;
using Volo.Abp.UI.Navigation;
using Volo.AIManagement.Blazor.Navigation;
using Volo.AIManagement.Client.Blazor;
using Volo.AIManagement.Localization;

namespace Volo.AIManagement.Blazor;

[DependsOn(
        typeof(AIManagementApplicationContractsModule),
        typeof(AIManagementClientBlazorModule),
        typeof(AbpMapperlyModule),
        typeof(AbpAspNetCoreComponentsWebThemingModule),
        typeof(Volo.Abp.PermissionManagement.Blazor.AbpPermissionManagementBlazorModule)
    )]
public class AIManagementBlazorModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Components whose ObjectMapperContext is this module type get the Mapperly mappers
        // registered here.
        context.Services.AddMapperlyObjectMapper<AIManagementBlazorModule>();
        Configure<AbpNavigationOptions>(options =>
        {
            options.MenuContributors.Add(new AIManagementBlazorMainMenuContributor());
        });

        Configure<AbpRouterOptions>(options =>
        {
            // Without this entry, the router would not scan this assembly, so page routes declared
            // in it would not resolve.
            options.AdditionalAssemblies.Add(typeof(AIManagementBlazorModule).Assembly);
        });

        Configure<AbpLocalizationOptions>(options =>
        {
            // With AbpUiResource as a base type, keys missing from AIManagementResource fall back
            // to the shared UI texts.
            options.Resources
                .Get<AIManagementResource>()
                .AddBaseTypes(typeof(global::Localization.Resources.AbpUi.AbpUiResource));
        });
    }
}
