// Stand-in: registers the string localizer and the shared UI texts (AbpUiResource).
using Localization.Resources.AbpUi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Volo.Abp.Modularity;

namespace Volo.Abp.Localization;

public class AbpLocalizationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddSingleton<IStringLocalizerFactory, AbpStringLocalizerFactory>();
        context.Services.AddTransient(typeof(IStringLocalizer<>), typeof(StringLocalizer<>));
        Configure<AbpLocalizationOptions>(options =>
        {
            options.Resources.Add<AbpUiResource>("en").AddVirtualJson("/Localization/AbpUi");
        });
    }
}
