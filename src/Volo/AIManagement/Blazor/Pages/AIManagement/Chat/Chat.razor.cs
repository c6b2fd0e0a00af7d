/*
 * Backs the chat playground page for one workspace, reached by workspace name and limited to the
 * playground policy. On start it resolves permissions, the current user id and the workspace, then
 * loads page data and breadcrumbs; any failure goes to HandleErrorAsync. It also holds
 * edit-workspace helpers that toggle and copy the LLM and embedder API keys. For MCP servers, it
 * first loads the workspace's existing connections and then the active servers not yet connected,
 * which feed the selection modal. The edit, connections and selection modals refuse to close on
 * Escape.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.Users;
using Volo.AIManagement.Client.Blazor.Components;
using Volo.AIManagement.Workspaces;
using Volo.AIManagement.McpServers;

using Volo.AIManagement.Localization;
using Microsoft.Extensions.Localization;
using Volo.Abp.UI.Navigation;
using Volo.Abp.Authorization;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

[Route("/ai-management/workspaces/{WorkspaceName}")]
[Authorize("AIManagement.Workspaces.Playground")]
public partial class Chat : AIManagementComponentBase
{
    [Inject]
    protected IJSRuntime JsRuntime { get; set; } = default!;

    [Inject]
    protected ILocalStorageService LocalStorageService { get; set; } = default!;

    [Parameter]
    public string WorkspaceName { get; set; } = default!;

    private ChatClientChat? _chatClientChat;
    private string? _currentChatId;
    /// <summary>
    /// Holds the signed-in user's id, or "anon" when there is none; it is part of the chat list
    /// storage key, so lists are kept per workspace and per user.
    /// </summary>
    private string? _currentUserId;
    private Modal? WorkspaceSettingsModal;
    private Validations? EditValidations;
    private string? _editingChatName;
    private TextInput? _editingChatNameInput;

    protected WorkspaceDetailDto? Workspace { get; set; }
    protected List<BreadcrumbItem> BreadcrumbItems { get => _breadcrumbItems; set => _breadcrumbItems = value; }

    
    protected WorkspaceUpdateInput? EditingEntity { get => _editWorkspaceModel; set => _editWorkspaceModel = value; }
    protected WorkspaceDetailDto? EditingEntityDto { get; set; }
    protected string? EditModalSelectedTab { get => _activeWizardTab; set => _activeWizardTab = value; }
    protected List<WorkspaceProviderDto>? ProvidersData { get => _availableLlmProviders; set => _availableLlmProviders = value; }
    protected List<EmbedderProviderDto>? EmbedderProvidersData { get => _availableEmbedderProviders; set => _availableEmbedderProviders = value; }
    protected List<VectorStoreProviderDto>? VectorStoreProvidersData { get => _availableVectorStoreProviders; set => _availableVectorStoreProviders = value; }
    protected bool HasUpdatePermission { get; set; }
    protected bool HasDataSourcePermission { get; set; }
    private bool IsEditingChatName { get; set; }
    private string? RenamingChatId { get; set; }
    protected bool ShowEditApiKeyPassword { get; set; }
    protected bool ShowEditEmbedderApiKeyPassword { get; set; }
    protected Modal? McpServerConnectionModal { get; set; }
    protected Modal? SelectMcpServerModal { get; set; }
    protected Modal? McpServerToolsModal { get; set; }
    protected List<WorkspaceMcpServerDto> WorkspaceMcpServers { get => _workspaceMcpServers; set => _workspaceMcpServers = value; }
    protected List<McpServerDto> AvailableMcpServers { get => _availableMcpServers; set => _availableMcpServers = value; }
    protected Guid SelectedMcpServerId { get; set; }
    protected bool IsConnectingMcpServer { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
        // With no user id, the key for workspace "Sales" becomes "ai-chat-list-Sales-anon", so
        // every anonymous visitor of that workspace maps to the same key.
        _currentUserId = CurrentUser?.Id?.ToString() ?? "anon";
        
        try
        {
            // If this lookup throws, the data load and the breadcrumbs are skipped, and only the
            // error handler runs.
            Workspace = await WorkspaceAppService.GetByNameAsync(WorkspaceName);
            
            await LoadDataAsync();
            await SetBreadcrumbItemsAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
    
    private Task SetBreadcrumbItemsAsync()
    {
        // Entries are appended, so a second call would duplicate them; only initialization calls
        // this.
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:AIManagement"]));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:Workspaces"], "/ai-management/workspaces"));
        BreadcrumbItems.Add(new BreadcrumbItem($"{L["ChatPlayground"]} - {WorkspaceName}"));
        return Task.CompletedTask;
    }

    private string GetChatPlaygroundTitle()
    {
        return $"{L["ChatPlayground"]} - {WorkspaceName}";
    }

    private Task OnGoToWorkspacesAsync()
    {
        NavigationManager.NavigateTo("/ai-management/workspaces", replace: false, forceLoad: false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns a reversed copy and leaves _chats in its order; stored A, B, C comes back as C, B,
    /// A.
    /// </summary>
    private List<ChatListItem> GetChatListNewestFirst()
    {
        return _chats.AsEnumerable().Reverse().ToList();
    }

    private string GetChatListStorageKey()
    {
        // The key joins a prefix, the workspace name and the user id, so the same user gets
        // separate lists in different workspaces.
        return "ai-chat-list-" + WorkspaceName + "-" + _currentUserId;
    }

    private string GetNewChatName()
    {
        return L["ChatPlayground:NewChat"];
    }
    
    #region Edit Workspace
    
    /// <summary>
    /// Cancels only an Escape close; every other close reason goes through.
    /// </summary>
    protected virtual Task ClosingEditModal(ModalClosingEventArgs eventArgs)
    {
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.EscapeClosing;
        return Task.CompletedTask;
    }
    
    protected virtual void ToggleEditApiKeyPasswordVisibility()
    {
        ShowEditApiKeyPassword = !ShowEditApiKeyPassword;
    }
    
    protected virtual async Task CopyEditApiKeyToClipboardAsync()
    {
        // Assumes the edit model is set. An empty key copies nothing and shows no message.
        if (!string.IsNullOrEmpty(EditingEntity!.ApiKey))
        {
            // Calls the browser Clipboard API through JS interop and awaits the returned promise
            // before the success notice.
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", EditingEntity.ApiKey);
            await Notify.Success(L["Copied"]);
        }
    }
    
    private Task OnGoToDataSourcesAsync()
    {
        // Navigates by workspace Id rather than name, and does nothing when the workspace never
        // loaded.
        if(Workspace != null)
        {
            NavigationManager.NavigateTo($"/ai-management/workspaces/{Workspace.Id}/data-sources", replace: false, forceLoad: false);
        }
        return Task.CompletedTask;
    }
    
    protected virtual void ToggleEditEmbedderApiKeyPasswordVisibility()
    {
        ShowEditEmbedderApiKeyPassword = !ShowEditEmbedderApiKeyPassword;
    }
    
    protected virtual async Task CopyEditEmbedderApiKeyToClipboardAsync()
    {
        // Same as the LLM key copy, applied to the embedder key.
        if (!string.IsNullOrEmpty(EditingEntity!.EmbedderApiKey))
        {
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", EditingEntity.EmbedderApiKey);
            await Notify.Success(L["Copied"]);
        }
    }

    /// <summary>
    /// Disabled only for a system workspace whose override flag is off; a null dto counts as
    /// non-system.
    /// </summary>
    protected bool IsProviderFieldDisabled => (EditingEntityDto?.IsSystem ?? false) && !EditingEntity!.OverrideSystemConfiguration;
    #endregion Edit Workspace

    #region MCP Server Connections

    /// <summary>
    /// Values without a localized label fall back to the enum member name.
    /// </summary>
    protected virtual string GetTransportTypeDisplayName(McpServerTransportType transportType)
    {
        return transportType switch
        {
            McpServerTransportType.Stdio => L["TransportType:Stdio"],
            McpServerTransportType.Sse => L["TransportType:Sse"],
            McpServerTransportType.StreamableHttp => L["TransportType:StreamableHttp"],
            _ => transportType.ToString()
        };
    }

    /// <summary>
    /// Connections are loaded before the modal shows, so it opens on current data; InvokeAsync runs
    /// Show on the component's render context.
    /// </summary>
    protected virtual async Task OpenMcpServerConnectionModalAsync()
    {
        if (Workspace == null)
        {
            return;
        }

        try
        {
            await LoadWorkspaceMcpServersAsync();
            await InvokeAsync(() => McpServerConnectionModal!.Show());
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task CloseMcpServerConnectionModalAsync()
    {
        // Clearing the connections here means the next open reloads them rather than showing stale
        // rows.
        WorkspaceMcpServers = new List<WorkspaceMcpServerDto>();

        if (McpServerConnectionModal != null)
        {
            await McpServerConnectionModal.Hide();
        }
    }

    protected virtual Task ClosingMcpServerConnectionModal(ModalClosingEventArgs eventArgs)
    {
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.EscapeClosing;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Order matters: the available list is filtered against WorkspaceMcpServers, so connections
    /// must load first. Errors are handled here and not rethrown.
    /// </summary>
    protected virtual async Task LoadWorkspaceMcpServersAsync()
    {
        if (Workspace == null)
        {
            return;
        }

        try
        {
            WorkspaceMcpServers = await WorkspaceAppService.GetMcpServerConnectionsAsync(Workspace.Id);
            await LoadAvailableMcpServersAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Each open clears the previous selection and the connecting flag, then refreshes the
    /// available list before showing.
    /// </summary>
    protected virtual async Task OpenSelectMcpServerModalAsync()
    {
        try
        {
            SelectedMcpServerId = Guid.Empty;
            IsConnectingMcpServer = false;
            await LoadAvailableMcpServersAsync();

            await InvokeAsync(() => SelectMcpServerModal!.Show());
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task LoadAvailableMcpServersAsync()
    {
        // Fetches only active servers, capped at 1000 results; servers past that cap never appear
        // as choices.
        var mcpServers = await McpServerAppService.GetListAsync(new McpServerGetListInput
        {
            MaxResultCount = 1000,
            IsActive = true
        });

        // Servers already connected to this workspace are excluded. With connected {A} and active
        // {A, B, C}, the list becomes B and C.
        var connectedMcpServerIds = WorkspaceMcpServers.Select(x => x.McpServerId).ToHashSet();

        AvailableMcpServers = mcpServers.Items
            .Where(x => !connectedMcpServerIds.Contains(x.Id))
            .ToList();
    }

    protected virtual async Task CloseSelectMcpServerModalAsync()
    {
        // The list stays: the inline picker of the connections modal shows it too.
        SelectedMcpServerId = Guid.Empty;

        if (SelectMcpServerModal != null)
        {
            await SelectMcpServerModal.Hide();
        }
    }

    protected virtual Task ClosingSelectMcpServerModal(ModalClosingEventArgs eventArgs)
    {
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.EscapeClosing;
        return Task.CompletedTask;
    }

    protected virtual void SelectMcpServer(McpServerDto mcpServer)
    {
        // Only records the chosen id; nothing is connected at this point.
        SelectedMcpServerId = mcpServer.Id;
    }

    protected virtual Task GoToMcpServersAsync()
    {
        // Leaves the page and passes openCreateModal=true in the query string to the MCP servers
        // page.
        NavigationManager.NavigateTo("/ai-management/mcp-servers?openCreateModal=true");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Uses the plain localized title until the workspace loads; after that it appends the
    /// workspace name, as in "… - Sales".
    /// </summary>
    protected virtual string GetMcpServerConnectionTitle()
    {
        var title = L["McpServerConnections"].Value;

        if (Workspace != null)
        {
            title = $"{L["McpServerConnections"].Value} - {Workspace.Name}";
        }

        return title;
    }
    #endregion
}

