/*
 * Adds an AI management group under the administration entry of the main menu, with child items
 * for workspaces and MCP servers. Each item is gated on a permission whose name is the item's own
 * AIManagementMenus constant.
 */
using System.Threading.Tasks;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.UI.Navigation;
using Volo.AIManagement.Localization;

namespace Volo.AIManagement.Blazor.Navigation;

public class AIManagementBlazorMainMenuContributor : IMenuContributor
{
    public async Task ConfigureMenuAsync(MenuConfigurationContext context)
    {
        // Any menu other than the main one passes through unchanged.
        if (context.Menu.Name == StandardMenus.Main)
        {
            await ConfigureMainMenuAsync(context);
        }
    }

    private Task ConfigureMainMenuAsync(MenuConfigurationContext context)
    {
        var l = context.GetLocalizer<AIManagementResource>();
        // The url "#" makes the parent a group header rather than a page. It is gated on the
        // Workspaces permission, not McpServers, so McpServers access alone does not meet the
        // parent's requirement.
        var aiManagement = new ApplicationMenuItem(
            AIManagementMenus.GroupName,
            l["Menu:AIManagement"],
            url: "#",
            icon: "fa fa-robot")
            .RequirePermissions(AIManagementMenus.Workspaces);
        context.Menu.GetAdministration().AddItem(aiManagement);
        aiManagement.AddItem(new ApplicationMenuItem(
            AIManagementMenus.Workspaces,
            l["Menu:Workspaces"],
            "/ai-management/workspaces",
            icon: "fa fa-toolbox"
        ).RequirePermissions(AIManagementMenus.Workspaces));
        aiManagement.AddItem(new ApplicationMenuItem(
            AIManagementMenus.McpServers,
            l["Menu:McpServers"],
            "/ai-management/mcp-servers",
            icon: "fa fa-server"
        ).RequirePermissions(AIManagementMenus.McpServers));
        // Nothing here is awaited, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
