using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;
using Volo.AIManagement.WorkspaceDataSources;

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

        // The module's data lives in one in-memory store for the life of the process.
        context.Services.AddSingleton<AIManagementInMemoryStore>();
        context.Services.AddSingleton<IMcpServerAppService, McpServerAppService>();
        context.Services.AddSingleton<IWorkspaceAppService, WorkspaceAppService>();

        context.Services.AddSingleton<WorkspaceDataSourceIndex>();
        context.Services.AddSingleton<IWorkspaceDataSourceAppService, WorkspaceDataSourceAppService>();
        Configure<WorkspaceDataSourceOptions>(options =>
        {
            options.AllowedFileExtensions.AddRange([".txt", ".md", ".pdf"]);
            options.MaxFileSize = 10 * 1024 * 1024;
        });
    }
}
