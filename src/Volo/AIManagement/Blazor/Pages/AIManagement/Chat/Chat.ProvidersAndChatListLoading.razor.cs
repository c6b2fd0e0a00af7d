/*
 * Loads the provider lists and the saved chat list for the Chat page, picks or starts a
 * conversation, and handles the inline rename keys and naming a chat after its first message.
 * LoadDataAsync fetches chat, embedder and vector-store providers from WorkspaceAppService in
 * turn. LoadConversationsAsync must fill _chats from local storage before
 * SelectOrCreateConversationAsync reads it. Stored entries are repaired while loading, and the
 * list is written back only when something was changed.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using static Volo.AIManagement.Client.Blazor.Components.ChatClientChat;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

[Authorize("AIManagement.Workspaces.Playground")]
public partial class Chat : AIManagementComponentBase
{
    private async Task HandleEnterKeyAsync(KeyboardEventArgs e)
    {
        // Only Enter commits the rename; other keys leave the input alone.
        if (e.Key == "Enter")
        {
            await CommitRenameChatAsync();
        }
    }

    /// <summary>
    /// Escape clears the pending rename and input, then re-renders.
    /// </summary>
    private async Task HandleEscapeKeyAsync(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            RenamingChatId = null;
            _editingChatNameInput = null;
            _editingChatName = string.Empty;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task LoadDataAsync()
    {
        // The loads run one after another, and each catches its own exception, so a failed call
        // leaves that list unchanged while the later loads still run.
        await LoadProvidersAsync();
        await LoadEmbedderProvidersAsync();
        await LoadVectorStoreProvidersAsync();
    }

    private async Task LoadProvidersAsync()
    {
        try
        {
            var providers = await WorkspaceAppService.GetProvidersAsync(new WorkspaceGetProvidersInput());
            ProvidersData = providers.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task LoadEmbedderProvidersAsync()
    {
        try
        {
            var providers = await WorkspaceAppService.GetEmbedderProvidersAsync();
            EmbedderProvidersData = providers.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task LoadVectorStoreProvidersAsync()
    {
        try
        {
            var providers = await WorkspaceAppService.GetVectorStoreProvidersAsync();
            VectorStoreProvidersData = providers.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task SelectOrCreateConversationAsync()
    {
        // An empty list leads to a new chat; otherwise index 0 of GetChatListNewestFirst is
        // activated.
        if (!_chats.Any())
        {
            await HandleNewChatAsync();
        }
        else
        {
            await ActivateChatAsync(GetChatListNewestFirst()[0].Id);
        }
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadConversationsAsync()
    {
        var json = await GetLocalStorageItemAsync(GetChatListStorageKey());
        var needsSave = false;

        if (!string.IsNullOrEmpty(json))
        {
            try
            {
                // A stored JSON null deserializes to null, so it falls back to an empty list.
                var items = JsonSerializer.Deserialize<List<ChatListItem>>(json) ?? new List<ChatListItem>();
                _chats = new List<ChatListItem>(items.Count);
                foreach (var item in items)
                {
                    // An entry without an Id is dropped, and needsSave rewrites storage so the
                    // dropped entry is not read again.
                    if (string.IsNullOrWhiteSpace(item.Id))
                    {
                        needsSave = true;
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(item.Name))
                    {
                        // A blank name is replaced with a generated one, and the repaired entry is
                        // saved back.
                        item.Name = GetNewChatName();
                        needsSave = true;
                    }
                    // Every entry read from storage counts as already persisted.
                    item.IsPersisted = true;
                    _chats.Add(item);
                }
            }
            catch
            {
                // Unreadable JSON resets the list to empty, and needsSave overwrites the bad
                // stored value.
                _chats = new List<ChatListItem>();
                needsSave = true;
            }
        }
        else
        {
            _chats = new List<ChatListItem>();
        }

        if (needsSave)
        {
            await SaveChatListAsync();
        }
    }

    private async Task OnFirstMessageAsync(FirstMessageEventArgs args)
    {
        // A missing conversation Id or an empty message leaves the chat name as it is.
        if (string.IsNullOrEmpty(args.ConversationId) || string.IsNullOrEmpty(args.Message))
        {
            return;
        }

        var message = args.Message.Trim();
        // The text is trimmed, cut with a limit of 30, then has its newlines turned into spaces,
        // so the limit is applied before the newlines are replaced.
        message = message.TruncateWithPostfix(30);
        message = message.Replace("\n", " ");
        var matched = _chats.FirstOrDefault(c => c.Id == args.ConversationId);

        // If no chat matches the Id, nothing is renamed or saved.
        if (matched != null)
        {
            matched.Name = message;
            matched.IsPersisted = true;

            await SaveChatListAsync();
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task<string> GetLocalStorageItemAsync(string key)
    {
        return await LocalStorageService.GetItemAsync(key);
    }
}
