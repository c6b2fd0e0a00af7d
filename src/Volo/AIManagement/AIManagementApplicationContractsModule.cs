using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.AIManagement.Localization;

namespace Volo.AIManagement;

[DependsOn(typeof(AbpLocalizationModule))]
public class AIManagementApplicationContractsModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpLocalizationOptions>(options =>
        {
            options.Resources.Add<AIManagementResource>("en").AddVirtualJson("/Localization/AIManagement");
        });
    }
}
