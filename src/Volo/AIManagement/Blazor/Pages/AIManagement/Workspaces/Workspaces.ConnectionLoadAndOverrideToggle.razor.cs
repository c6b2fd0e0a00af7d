/*
 * Loads a workspace's MCP server connections into page state and applies the
 * override-system-configuration toggle to the workspace being edited.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Volo.Abp.Application.Dtos;
using Volo.Abp.BlazoriseUI;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize(AIManagementPermissions.Workspaces.Default)]
public partial class Workspaces : AbpCrudPageBase<
    IWorkspaceAppService,
    WorkspaceDetailDto,
    WorkspaceDto,
    Guid,
    WorkspaceGetListInput,
    WorkspaceCreateInput,
    WorkspaceUpdateInput>
{
    private async Task GetMcpServerConnectionsAsync()
    {
        try
        {
            // Uses the workspace id already stored in McpServerConnectionWorkspaceId, so that
            // field must be set before this runs.
            WorkspaceMcpServers = await AppService.GetMcpServerConnectionsAsync(
                McpServerConnectionWorkspaceId);
        }
        catch (Exception ex)
        {
            // On failure the error goes to HandleErrorAsync and WorkspaceMcpServers keeps its
            // previous value.
            await HandleErrorAsync(ex);
        }
    }

    private async Task EditingOverrideSystemConfigurationCheckedChangedHandler(bool value)
    {
        EditingEntity.OverrideSystemConfiguration = value;
        // Runs StateHasChanged through the component's dispatcher so the page re-renders with the
        // new flag.
        await InvokeAsync(StateHasChanged);
    }

}
