using System;
using System.Threading.Tasks;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Localization;
using Volo.AIManagement.Providers;
using Volo.AIManagement.Workspaces;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.Localization;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    /// <summary>
    /// Reloads the full workspace details instead of trusting the grid row, so the edit form
    /// reflects the stored state. Any failure, including in the provider list loads, goes to
    /// HandleErrorAsync.
    /// </summary>
    protected override async Task OpenEditModalAsync(WorkspaceDto entity)
    {
        try
        {
            // Validation state left over from an earlier edit is cleared before new values are
            // loaded.
            if (EditValidationsRef != null)
            {
                await EditValidationsRef.ClearAll();
            }

            EditingEntityId = entity.Id;
            EditingEntityDto = await AppService.GetAsync(EditingEntityId);
            EditingEntity = ObjectMapper.Map<WorkspaceDetailDto, WorkspaceUpdateInput>(EditingEntityDto);
            // Null provider values become empty strings so the form's provider fields bind to a
            // non-null value.
            EditingEntity.EmbedderProvider ??= string.Empty;
            EditingEntity.VectorStoreProvider ??= string.Empty;
            EditModalSelectedTab = "Basics";
            ShowEditApiKeyPassword = false;
            ShowEditEmbedderApiKeyPassword = false;

            // The chat provider list is loaded with an empty filter.
            await GetProvidersAsync(string.Empty);
            await GetEmbedderProvidersAsync();
            await GetVectorStoreProvidersAsync();

            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task ClearConnectionAndCloseModalAsync(WorkspaceMcpServerDto mcpServerConnection)
    {
        try
        {
            // Nothing is removed unless the user confirms. The workspace's server list is reloaded
            // only after a successful removal.
            if (await Message.Confirm(L["AreYouSureYouWantToDisconnectThisMcpServer"]))
            {
                await AppService.RemoveMcpServerConnectionAsync(McpServerConnectionWorkspaceId, mcpServerConnection.McpServerId);
                await Notify.Success(L["McpServerDisconnected"]);
                await LoadWorkspaceMcpServersAsync();
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
