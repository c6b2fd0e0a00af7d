/*
 * Code-behind for the workspace CRUD page that links MCP servers to a workspace, toggles those
 * links on and off, and duplicates a workspace. Every action calls the workspace app service,
 * shows a success notice, then reloads the affected list. MCP actions all target the workspace
 * held in McpServerConnectionWorkspaceId, which must be set before they run. Any exception is
 * passed to HandleErrorAsync, so the page shows the error and keeps running.
 */
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.AspNetCore.Components.Web.Theming.Layout;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.Localization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.PermissionManagement.Blazor.Components;
using Volo.AIManagement;
using Volo.AIManagement.Workspaces;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Blazor;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces
{
    [Authorize(AIManagementPermissions.Workspaces.Default)]
    public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
    {
        /// <summary>
        /// Links the chosen server to the current workspace, then refreshes the connection list and
        /// closes the picker.
        /// </summary>
        private async Task ConnectMcpServerAsync(McpServerDto mcpServer)
        {
            try
            {
                // The busy flag is raised and rendered before the service call so the UI shows the
                // pending connect.
                IsConnectingMcpServer = true;
                await InvokeAsync(StateHasChanged);
                await AppService.AddMcpServerConnectionAsync(McpServerConnectionWorkspaceId, new WorkspaceMcpServerConnectionInput { McpServerId = mcpServer.Id });
                await Notify.Success(L["McpServerConnected"]);
                await LoadWorkspaceMcpServersAsync();
                // The picker closes only after a successful connect; on failure it stays open for
                // another try.
                await CloseSelectMcpServerModalAsync();
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
            finally
            {
                // Runs after both success and failure, so the busy flag never stays stuck on.
                IsConnectingMcpServer = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// The connection is identified by workspace id plus McpServerId; this differs from
        /// EnableMcpServerAsync only in sending IsEnabled false.
        /// </summary>
        private async Task DisableMcpServerAsync(WorkspaceMcpServerDto mcpServerConnection)
        {
            try
            {
                await AppService.UpdateMcpServerConnectionAsync(McpServerConnectionWorkspaceId, new WorkspaceMcpServerUpdateInput { McpServerId = mcpServerConnection.McpServerId, IsEnabled = false });
                await Notify.Success(L["McpServerUpdated"]);
                await LoadWorkspaceMcpServersAsync();
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }

        private async Task EnableMcpServerAsync(WorkspaceMcpServerDto mcpServerConnection)
        {
            try
            {
                await AppService.UpdateMcpServerConnectionAsync(McpServerConnectionWorkspaceId, new WorkspaceMcpServerUpdateInput { McpServerId = mcpServerConnection.McpServerId, IsEnabled = true });
                await Notify.Success(L["McpServerUpdated"]);
                await LoadWorkspaceMcpServersAsync();
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }

        private async Task DuplicateEntityAsync()
        {
            try
            {
                // If the validation reference is null or any field fails, nothing is sent and no
                // message is shown.
                if (DuplicateValidationsRef != null && await DuplicateValidationsRef.ValidateAll())
                {
                    await AppService.DuplicateAsync(DuplicatingEntityId, DuplicateWorkspaceInput);
                    await Message.Success(L["SuccessfullyDuplicated"]);
                    // Reloads the grid so the new copy appears before the modal closes.
                    await GetEntitiesAsync();
                    await CloseDuplicateModalAsync();
                }
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }

        protected virtual async Task CloseSelectMcpServerModalAsync()
        {
            // Clears the selection and choices so the next opening starts empty.
            SelectedMcpServerId = Guid.Empty;
            AvailableMcpServers = new List<McpServerDto>();

            if (SelectMcpServerModal != null)
            {
                await SelectMcpServerModal.Hide();
            }
        }

        protected virtual async Task CloseMcpServerConnectionModalAsync()
        {
            // Drops the loaded connections so stale rows are not shown for another workspace.
            WorkspaceMcpServers = new List<WorkspaceMcpServerDto>();

            if (McpServerConnectionModal != null)
            {
                await McpServerConnectionModal.Hide();
            }
        }
    }
}
