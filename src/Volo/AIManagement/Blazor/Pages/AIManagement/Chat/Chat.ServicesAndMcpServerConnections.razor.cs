/*
 * Partial piece of the Chat Blazor component that manages which MCP servers are connected to the
 * current workspace, alongside shared chat UI state. Injected navigation, MCP server and workspace
 * services are stored through property setters into private fields. Enabling, disabling and
 * removing a connection each call the workspace service with the workspace id, show a success
 * notice and then reload the workspace's MCP server list. Any exception is passed to
 * HandleErrorAsync instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Volo.Abp.BlazoriseUI;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

public partial class Chat : AIManagementComponentBase
{
    /// <summary>
    /// The injection setter writes the backing field, so code can read either the property or the
    /// field and get the same instance.
    /// </summary>
    [Inject]
    private NavigationManager NavigationManager
    {
        get => _navigationManager;
        set => _navigationManager = value;
    }

    [Inject]
    private IMcpServerAppService McpServerAppService
    {
        get => _mcpServerAppService;
        set => _mcpServerAppService = value;
    }

    [Inject]
    private IWorkspaceAppService WorkspaceAppService
    {
        get => _workspaceAppService;
        set => _workspaceAppService = value;
    }

    private NavigationManager _navigationManager = default!;

    private IMcpServerAppService _mcpServerAppService = default!;

    private IWorkspaceAppService _workspaceAppService = default!;

    private List<BreadcrumbItem> _breadcrumbItems = new();

    private List<ChatListItem> _chats = new();

    private bool _isChatsLoading = true;

    private bool _isWorkspaceSettingsModalVisible;

    private WorkspaceUpdateInput _editWorkspaceModel = new();

    /// <summary>
    /// The settings wizard opens on the "Basics" tab whenever this component is created.
    /// </summary>
    private string _activeWizardTab = "Basics";

    private List<WorkspaceProviderDto> _availableLlmProviders = new();

    private List<EmbedderProviderDto> _availableEmbedderProviders = new();

    private List<VectorStoreProviderDto> _availableVectorStoreProviders = new();

    private string _inputText = string.Empty;

    private List<WorkspaceMcpServerDto> _workspaceMcpServers = new();

    private List<McpServerDto> _availableMcpServers = new();

    protected virtual async Task ConnectSelectedMcpServerAsync()
    {
        // Guid.Empty means no server has been picked, so no lookup or connect call is made.
        if (SelectedMcpServerId == Guid.Empty)
        {
            return;
        }

        // If the selected id is no longer among AvailableMcpServers, FirstOrDefault returns null
        // and the method ends without connecting.
        var mcpServer = AvailableMcpServers.FirstOrDefault(x => x.Id == SelectedMcpServerId);
        if (mcpServer != null)
        {
            await ConnectMcpServerAsync(mcpServer);
        }
    }

    private bool IsChatSelected(ChatListItem chat)
    {
        // The chat list marks one item active by comparing against _currentChatId, which the list
        // item's click handler assigns.
        return chat.Id == _currentChatId;
    }

    protected virtual async Task EnableMcpServerConnectionAsync(WorkspaceMcpServerDto mcpServerConnection)
    {
        // Without a loaded workspace there is no id to send, so the method returns without
        // notifying the user.
        if (Workspace == null)
        {
            return;
        }

        try
        {
            // Only the server id and IsEnabled = true are sent for the connection.
            await WorkspaceAppService.UpdateMcpServerConnectionAsync(
                Workspace.Id,
                new WorkspaceMcpServerUpdateInput
                {
                    McpServerId = mcpServerConnection.McpServerId,
                    IsEnabled = true
                }
            );

            await Notify.Success(L["McpServerUpdated"]);
            // The list is reloaded only after the update succeeds. If the update throws, the
            // success notice and the reload are both skipped.
            await LoadWorkspaceMcpServersAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task DisableMcpServerConnectionAsync(WorkspaceMcpServerDto mcpServerConnection)
    {
        if (Workspace == null)
        {
            return;
        }

        try
        {
            // This mirrors enabling, with IsEnabled = false in the request.
            await WorkspaceAppService.UpdateMcpServerConnectionAsync(
                Workspace.Id,
                new WorkspaceMcpServerUpdateInput
                {
                    McpServerId = mcpServerConnection.McpServerId,
                    IsEnabled = false
                }
            );

            await Notify.Success(L["McpServerUpdated"]);
            await LoadWorkspaceMcpServersAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task RemoveMcpServerConnectionAsync(WorkspaceMcpServerDto mcpServerConnection)
    {
        if (Workspace == null)
        {
            return;
        }

        try
        {
            // If the user declines the confirmation, the method returns before any removal,
            // notification or reload.
            if (!await Message.Confirm(L["AreYouSureYouWantToDisconnectThisMcpServer"]))
            {
                return;
            }

            await WorkspaceAppService.RemoveMcpServerConnectionAsync(Workspace.Id, mcpServerConnection.McpServerId);

            await Notify.Success(L["McpServerDisconnected"]);
            await LoadWorkspaceMcpServersAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
