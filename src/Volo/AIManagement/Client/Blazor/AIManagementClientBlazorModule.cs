using Volo.Abp.Modularity;

namespace Volo.AIManagement.Client.Blazor;

public class AIManagementClientBlazorModule : AbpModule
{
}
