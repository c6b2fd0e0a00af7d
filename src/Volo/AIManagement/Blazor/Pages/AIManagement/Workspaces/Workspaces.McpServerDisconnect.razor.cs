/*
 * Detaches an MCP server from the workspace whose id is held in McpServerConnectionWorkspaceId,
 * asking the user to confirm first, then showing a notice and reloading that workspace's server
 * list.
 */
using System;
using System.Threading.Tasks;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Localization;
using Volo.AIManagement.Workspaces;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.Localization;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    protected virtual async Task DisconnectMcpServerAsync(WorkspaceMcpServerDto mcpServerConnection)
    {
        try
        {
            // If the user declines, nothing is removed, announced or reloaded.
            if (await Message.Confirm(L["AreYouSureYouWantToDisconnectThisMcpServer"]))
            {
                // The connection is picked by the workspace id and the server id from the given
                // row.
                await AppService.RemoveMcpServerConnectionAsync(McpServerConnectionWorkspaceId, mcpServerConnection.McpServerId);
                await Notify.Success(L["McpServerDisconnected"]);
                // The reload runs only after a successful removal.
                await LoadWorkspaceMcpServersAsync();
            }
        }
        catch (Exception ex)
        {
            // A failure in any step lands here, so a failed removal skips the success notice and
            // the reload.
            await HandleErrorAsync(ex);
        }
    }
}
