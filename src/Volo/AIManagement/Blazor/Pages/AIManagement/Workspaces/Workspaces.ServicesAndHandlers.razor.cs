/*
 * Backs the workspace management page with handlers for duplicating a workspace, navigating to
 * related pages, showing, hiding and copying API keys, loading embedder and vector store provider
 * lists, and managing the MCP server connections of one workspace at a time. The MCP flow runs on
 * shared state. Opening the connection modal stores the workspace id and name, and every later
 * load, update and remove call reads that id. The selection modal builds AvailableMcpServers from
 * active servers not already in WorkspaceMcpServers, and the chosen id in SelectedMcpServerId is
 * looked up again before connecting. Most handlers catch exceptions and pass them to
 * HandleErrorAsync instead of throwing to the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Volo.Abp.Application.Dtos;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.BlazoriseUI;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    /// <summary>
    /// Used only to list active MCP servers when the selection modal is built.
    /// </summary>
    [Inject]
    private IMcpServerAppService McpServerAppService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private Volo.Abp.IApplicationInfoAccessor ApplicationInfoAccessor { get; set; } = default!;

    [Inject]
    private AbpBlazorMessageLocalizerHelper<AIManagementResource> LH { get; set; } = default!;

    /// <summary>
    /// Sends the duplicate only when every validator passes, so failed validation leaves the modal
    /// open with nothing sent.
    /// </summary>
    protected virtual async Task DuplicateWorkspaceAsync()
    {
        try
        {
            if (await DuplicateValidationsRef!.ValidateAll())
            {
                await AppService.DuplicateAsync(DuplicatingEntityId, DuplicatingEntity);
                await Message.Success(L["SuccessfullyDuplicated"]);
                await GetEntitiesAsync();
                // The list is refreshed before the modal closes, so an exception while refreshing
                // skips the close and the modal stays open.
                await CloseDuplicateModalAsync();
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual Task GoToChatPlaygroundAsync(WorkspaceDto entity)
    {
        // The chat playground route is keyed by the workspace name, while the data sources route
        // below uses the Id.
        NavigationManager.NavigateTo("/ai-management/workspaces/" + entity.Name);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only flips a flag that the markup reads, so each call switches between masked and plain
    /// display.
    /// </summary>
    protected virtual void ToggleCreateApiKeyPasswordVisibility()
    {
        ShowCreateApiKeyPassword = !ShowCreateApiKeyPassword;
    }

    protected virtual void ToggleEditApiKeyPasswordVisibility()
    {
        ShowEditApiKeyPassword = !ShowEditApiKeyPassword;
    }

    /// <summary>
    /// A null or empty key does nothing and shows no notification; otherwise the key goes to the
    /// browser Clipboard API through JS interop, and the toast appears only after that call
    /// returns.
    /// </summary>
    protected virtual async Task CopyCreateApiKeyToClipboardAsync()
    {
        if (!string.IsNullOrEmpty(NewEntity.ApiKey))
        {
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", NewEntity.ApiKey);
            await Notify.Success(L["Copied"]);
        }
    }

    protected virtual async Task CopyEditApiKeyToClipboardAsync()
    {
        if (!string.IsNullOrEmpty(EditingEntity.ApiKey))
        {
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", EditingEntity.ApiKey);
            await Notify.Success(L["Copied"]);
        }
    }

    protected virtual async Task OpenManagePermissionsModalAsync(WorkspaceDto entity)
    {
        // The workspace Id is the permission provider key and the name is only a display label.
        await PermissionManagementModal.OpenAsync(
            AIManagementPermissions.ResourceName,
            entity.Id.ToString(),
            entity.Name);
    }

    protected virtual Task ManageDataSourcesAsync(WorkspaceDto entity)
    {
        NavigationManager.NavigateTo(
            $"/ai-management/workspaces/{entity.Id}/data-sources");
        return Task.CompletedTask;
    }

    protected virtual async Task GetEmbedderProvidersAsync()
    {
        try
        {
            // A successful load replaces the previous list, and a failed one keeps the old list
            // while the error is shown.
            var result = await AppService.GetEmbedderProvidersAsync();
            EmbedderProvidersData = result.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task GetVectorStoreProvidersAsync()
    {
        try
        {
            var result = await AppService.GetVectorStoreProvidersAsync();
            VectorStoreProvidersData = result.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual void ToggleCreateEmbedderApiKeyPasswordVisibility()
    {
        ShowCreateEmbedderApiKeyPassword = !ShowCreateEmbedderApiKeyPassword;
    }

    protected virtual void ToggleEditEmbedderApiKeyPasswordVisibility()
    {
        ShowEditEmbedderApiKeyPassword = !ShowEditEmbedderApiKeyPassword;
    }

    protected virtual async Task CopyCreateEmbedderApiKeyToClipboardAsync()
    {
        if (!string.IsNullOrEmpty(NewEntity.EmbedderApiKey))
        {
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", NewEntity.EmbedderApiKey);
            await Notify.Success(L["Copied"]);
        }
    }

    protected virtual async Task CopyEditEmbedderApiKeyToClipboardAsync()
    {
        if (!string.IsNullOrEmpty(EditingEntity.EmbedderApiKey))
        {
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", EditingEntity.EmbedderApiKey);
            await Notify.Success(L["Copied"]);
        }
    }

    protected virtual string GetTransportTypeDisplayName(McpServerTransportType transportType)
    {
        // A value outside the three handled cases falls back to its enum identifier rather than a
        // localized label.
        return transportType switch
        {
            McpServerTransportType.Stdio => L["TransportType:Stdio"],
            McpServerTransportType.Sse => L["TransportType:Sse"],
            McpServerTransportType.StreamableHttp => L["TransportType:StreamableHttp"],
            _ => transportType.ToString()
        };
    }

    protected virtual async Task OpenMcpServerConnectionModalAsync(WorkspaceDto entity)
    {
        try
        {
            // These fields are set first because LoadWorkspaceMcpServersAsync reads the workspace
            // Id.
            McpServerConnectionWorkspaceId = entity.Id;
            McpServerConnectionWorkspaceName = entity.Name;

            // This load catches its own errors, so the modal still opens after a failed load and
            // shows the previous WorkspaceMcpServers.
            await LoadWorkspaceMcpServersAsync();
            await InvokeAsync(ShowMcpServerConnectionModalAsync);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual Task ClosingMcpServerConnectionModal(ModalClosingEventArgs eventArgs)
    {
        // Only a close caused by lost focus is cancelled, so clicking outside keeps the modal open
        // while the other close reasons still close it.
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.FocusLostClosing;
        return Task.CompletedTask;
    }

    protected virtual async Task LoadWorkspaceMcpServersAsync()
    {
        try
        {
            // The enable, disable and remove handlers also call this to refresh the list after
            // each change.
            WorkspaceMcpServers = await AppService.GetMcpServerConnectionsAsync(McpServerConnectionWorkspaceId);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task OpenSelectMcpServerModalAsync()
    {
        try
        {
            // The selection and the connecting flag are reset on every open so state from an
            // earlier pick does not carry over.
            SelectedMcpServerId = Guid.Empty;
            IsConnectingMcpServer = false;

            // Fetches one page of at most 1000 active servers, so servers past the first 1000
            // never appear as choices.
            var allMcpServers = await McpServerAppService.GetListAsync(new McpServerGetListInput
            {
                MaxResultCount = 1000,
                IsActive = true
            });

            // A hash set gives constant-time lookups. For example, with active servers A, B and C
            // and B already connected, the list becomes A and C.
            var connectedMcpServerIds = WorkspaceMcpServers
                .Select(x => x.McpServerId)
                .ToHashSet();

            AvailableMcpServers = allMcpServers.Items
                .Where(x => !connectedMcpServerIds.Contains(x.Id))
                .ToList();

            await InvokeAsync(ShowSelectMcpServerModalAsync);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual Task ClosingSelectMcpServerModal(ModalClosingEventArgs eventArgs)
    {
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.FocusLostClosing;
        return Task.CompletedTask;
    }

    protected virtual void SelectMcpServer(McpServerDto mcpServer)
    {
        // Only records the choice; connecting is a separate step in ConnectSelectedMcpServerAsync.
        SelectedMcpServerId = mcpServer.Id;
    }

    protected virtual Task GoToMcpServersAsync()
    {
        // Passes openCreateModal=true in the query string to the MCP servers page.
        NavigationManager.NavigateTo("/ai-management/mcp-servers?openCreateModal=true");
        return Task.CompletedTask;
    }

    protected virtual string GetMcpServerConnectionTitle()
    {
        // With the name "Support" the title becomes the localized heading followed by " -
        // Support"; a null or whitespace name gives the heading alone.
        if (!string.IsNullOrWhiteSpace(McpServerConnectionWorkspaceName))
        {
            return $"{L["McpServerConnections"]} - {McpServerConnectionWorkspaceName}";
        }

        return L["McpServerConnections"];
    }

    protected static string FormatDateTime(DateTime dateTime)
    {
        // DateTime.ToLocalTime treats a value of Unspecified kind as UTC. The "g" format gives a
        // short date and short time in the current culture.
        return dateTime.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture);
    }

    protected virtual async Task ConnectSelectedMcpServerAsync()
    {
        // Guid.Empty means no server has been picked.
        if (SelectedMcpServerId == Guid.Empty)
        {
            return;
        }

        // The id is checked against AvailableMcpServers, so an id missing from the current list
        // returns without connecting.
        var mcpServer = AvailableMcpServers.FirstOrDefault(x => x.Id == SelectedMcpServerId);
        if (mcpServer is not null)
        {
            await ConnectMcpServerAsync(mcpServer);
        }
    }

    protected virtual async Task EnableMcpServerConnectionAsync(WorkspaceMcpServerDto mcpServerConnection)
    {
        try
        {
            // Enable and disable send the same input and differ only in IsEnabled. The connection
            // is identified by the stored workspace Id plus the server's McpServerId.
            await AppService.UpdateMcpServerConnectionAsync(
                McpServerConnectionWorkspaceId,
                new WorkspaceMcpServerUpdateInput
                {
                    McpServerId = mcpServerConnection.McpServerId,
                    IsEnabled = true
                });

            await Notify.Success(L["McpServerUpdated"]);
            await LoadWorkspaceMcpServersAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task DisableMcpServerConnectionAsync(WorkspaceMcpServerDto mcpServerConnection)
    {
        try
        {
            await AppService.UpdateMcpServerConnectionAsync(
                McpServerConnectionWorkspaceId,
                new WorkspaceMcpServerUpdateInput
                {
                    McpServerId = mcpServerConnection.McpServerId,
                    IsEnabled = false
                });

            await Notify.Success(L["McpServerUpdated"]);
            // Reloading after the change keeps the shown enabled state in line with the server.
            await LoadWorkspaceMcpServersAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task RemoveMcpServerConnectionAsync(WorkspaceMcpServerDto mcpServerConnection)
    {
        try
        {
            // A declined confirmation returns before any server call is made.
            if (!await Message.Confirm(L["AreYouSureYouWantToDisconnectThisMcpServer"]))
            {
                return;
            }

            await AppService.RemoveMcpServerConnectionAsync(
                McpServerConnectionWorkspaceId,
                mcpServerConnection.McpServerId);

            await Notify.Success(L["McpServerDisconnected"]);
            await LoadWorkspaceMcpServersAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
