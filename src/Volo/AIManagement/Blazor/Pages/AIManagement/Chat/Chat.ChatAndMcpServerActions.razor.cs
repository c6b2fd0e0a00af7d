/*
 * Handles the chat list and MCP server actions of the workspace playground page. It closes the
 * workspace settings modal, starts or reuses a new chat, deletes a chat along with its
 * browser-stored history, and connects an MCP server to the workspace. These methods share the
 * page's chat list, current chat id and chat client, and switch chats through ActivateChatAsync.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;
using Volo.Abp.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Volo.Abp.Application.Dtos;
using Microsoft.JSInterop;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

[Authorize("AIManagement.Workspaces.Playground")]
public partial class Chat : AIManagementComponentBase
{
    private async Task CloseEditWorkspaceModalAsync()
    {
        // Resets the edit state so the next opening of the modal starts from an empty form.
        EditingEntity = new WorkspaceUpdateInput();
        EditingEntityDto = null;
        if (WorkspaceSettingsModal != null)
        {
            await WorkspaceSettingsModal.Hide();
        }
    }

    private async Task HandleNewChatAsync()
    {
        // Only one unsaved chat is kept; a new-chat request while one exists just switches to it.
        var newChat = _chats.FirstOrDefault(c => !c.IsPersisted);
        if (newChat != null)
        {
            await ActivateChatAsync(newChat.Id);
            return;
        }

        var newId = $"chat-{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";
        _chats.Add(new ChatListItem { Id = newId, Name = GetNewChatName() });
        
        // Registers the conversation with the chat client, when there is one, before activating
        // it.
        if (_chatClientChat != null)
        {
            await _chatClientChat.CreateConversationAsync(newId);
        }

        await ActivateChatAsync(newId);
    }

    private async Task HandleDeleteChatAsync(string id)
    {
        if (!await Message.Confirm(L["AreYouSureYouWantToDeleteThisChat"]))
        {
            return;
        }

        // The trimmed list is saved before the stored history is removed.
        _chats = _chats.Where(c => c.Id != id).ToList();
        await SaveChatListAsync();
        
        // These keys must match the format used when the chat was stored, user id included,
        // or the entries stay behind in browser storage.
        var messagesStorageKey = $"ai-chat-history-{WorkspaceName}-{_currentUserId}-{id}";
        var modelStorageKey = $"ai-chat-model-{WorkspaceName}-{_currentUserId}-{id}";
        
        await RemoveLocalStorageItemAsync(messagesStorageKey);
        await RemoveLocalStorageItemAsync(modelStorageKey);

        if (_currentChatId == id)
        {
            if (_chats.Any())
            {
                // If the open chat was deleted, the newest remaining chat becomes active.
                var firstChat = GetChatListNewestFirst()[0];
                await ActivateChatAsync(firstChat.Id);
            }
            else
            {
                // With no chats left, the current id is cleared and the client is switched to no
                // conversation.
                _currentChatId = null;
                if (_chatClientChat != null)
                {
                    await _chatClientChat.SwitchConversationAsync(null);
                }
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task ConnectMcpServerAsync(McpServerDto mcpServer)
    {
        if (Workspace == null) return;

        try
        {
            // The flag is rendered before the service call, and the finally block clears it even
            // when the call fails.
            IsConnectingMcpServer = true;
            await InvokeAsync(StateHasChanged);

            await WorkspaceAppService.AddMcpServerConnectionAsync(Workspace.Id, new WorkspaceMcpServerConnectionInput
            {
                McpServerId = mcpServer.Id
            });

            await Notify.Success(L["McpServerConnected"]);
            await LoadWorkspaceMcpServersAsync();
            await CloseSelectMcpServerModalAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
        finally
        {
            IsConnectingMcpServer = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
