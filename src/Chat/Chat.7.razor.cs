using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Settings;
using Volo.AIManagement.Workspaces;
using Volo.AIManagement.Blazor.Pages.AIManagement.Chat.Components.Embedder;
using Volo.AIManagement.Client.Blazor.Pages.AIManagement.Chat.Components;
using Volo.Abp.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Volo.Abp.Application.Dtos;
using Microsoft.JSInterop;
using Volo.AIManagement.ApiKeys;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

[Route("/ai-management/workspaces/{WorkspaceName}")]
[Authorize("AIManagement.Workspaces.Playground")]
public partial class Chat : AIManagementComponentBase
{
    private async Task CloseEditWorkspaceModalAsync()
    {
        EditingEntity = new WorkspaceUpdateInput();
        EditingEntityDto = null;
        if (EditWorkspaceModal != null)
        {
            await EditWorkspaceModal.Hide();
        }
    }

    private async Task HandleNewChatAsync()
    {
        // Reuse an existing unsaved chat instead of adding another, so repeated clicks never pile
        // up empty conversations.
        var newChat = chatList.FirstOrDefault(c => !c.IsPersisted);
        if (newChat != null)
        {
            await ActivateChatAsync(newChat.Id);
            return;
        }

        // The id is "chat-" plus the current Unix time in milliseconds.
        var newId = $"chat-{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";
        var defaultTitle = GetDefaultChatName();
        chatList.Add(new ChatListItem { Id = newId, Name = defaultTitle });
        
        if (ChatComponent != null)
        {
            await ChatComponent.CreateConversationAsync(newId);
        }

        await ActivateChatAsync(newId);
    }

    private async Task HandleDeleteChatAsync(string id)
    {
        var confirmed = await Message.Confirm(L["AreYouSureYouWantToDeleteThisChat"]);
        if (!confirmed)
        {
            return;
        }

        chatList = chatList.Where(c => c.Id != id).ToList();
        await SaveChatListAsync();
        
        // These keys must match the format used when the chat was stored, session secret included,
        // or the entries stay behind in browser storage.
        var messagesStorageKey = $"ai-chat-history-{WorkspaceName}-{_sessionSecret}-{id}";
        var modelStorageKey = $"ai-chat-model-{WorkspaceName}-{_sessionSecret}-{id}";
        
        await RemoveLocalStorageItemAsync(messagesStorageKey);
        await RemoveLocalStorageItemAsync(modelStorageKey);

        // If the active chat was deleted, fall back to the first chat in display order, or clear
        // the pane when none remain.
        if (_activeChatId == id)
        {
            if (chatList.Any())
            {
                var firstChat = GetOrderedChatList()[0];
                await ActivateChatAsync(firstChat.Id);
            }
            else
            {
                _activeChatId = null;
                if (ChatComponent != null)
                {
                    await ChatComponent.SwitchConversationAsync(null);
                }
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleMcpServerChipClicked(Volo.AIManagement.McpServers.McpServerDto mcpServer)
    {
        if (Workspace == null) return;

        try
        {
            IsConnectingMcpServer = true;
            await InvokeAsync(StateHasChanged);

            await AIManagementWorkspaceAppService.AddMcpServerConnectionAsync(Workspace.Id, new WorkspaceMcpServerConnectionInput
            {
                McpServerId = mcpServer.Id
            });

            await Notify.Success(L["McpServerConnected"]);
            await LoadWorkspaceMcpServersAsync();
            // The modal closes only after a successful connect and reload. On failure it stays
            // open.
            await CloseSelectMcpServerModalAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
        finally
        {
            // Runs on failure too, so the busy flag never stays set.
            IsConnectingMcpServer = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
