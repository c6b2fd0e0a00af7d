using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.AIManagement.Chats;

namespace Volo.AIManagement.Client.Blazor;

public class AIManagementClientBlazorModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // The chat client component answers through the workspace's model and MCP tools.
        context.Services.AddTransient<WorkspaceChatService>();
    }
}
