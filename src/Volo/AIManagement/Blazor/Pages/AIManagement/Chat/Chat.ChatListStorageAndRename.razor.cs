/*
 * Loads the stored chat list on first render, opens the workspace settings editor, and renames
 * chats, saving persisted chats to browser local storage as JSON. A rename starts with
 * StartRenameAsync, which makes that chat the current one, records its id in RenamingChatId and
 * copies its name into _editingChatName. CommitRenameChatAsync then applies the edited name and
 * resaves the list. Both methods, along with ActivateChatAsync, share _chats, _currentChatId and
 * the rename fields.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

public partial class Chat
{
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // The list is loaded and a chat selected only once; later renders return straight after
        // the base call.
        if (!firstRender)
        {
            return;
        }

        try
        {
            // The stored chat list loads before a chat is selected, so the selection can start from it.
            // The finally block always clears the loading flag, even when a load throws.
            await LoadConversationsAsync();
            await SelectOrCreateConversationAsync();
        }
        finally
        {
            _isChatsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    protected async Task SetPermissionsAsync()
    {
        HasUpdatePermission = await AuthorizationService.IsGrantedAsync("AIManagement.Workspaces.Update");
        HasDataSourcePermission = await AuthorizationService.IsGrantedAsync("AIManagement.WorkspaceDataSources");
    }

    private async Task OnOverrideSystemConfigurationChangedAsync(bool value)
    {
        EditingEntity.OverrideSystemConfiguration = value;
        await InvokeAsync(StateHasChanged);
    }

    private async Task OpenEditWorkspaceModalAsync()
    {
        if (Workspace == null)
        {
            return;
        }

        try
        {
            // Clears any validation messages left over from the previous time the editor was opened.
            if (EditValidations != null)
            {
                await EditValidations.ClearAll();
            }

            // The editor works on a mapped WorkspaceUpdateInput copy, while EditingEntityDto keeps
            // the loaded workspace.
            EditingEntityDto = Workspace;
            EditingEntity = ObjectMapper.Map<WorkspaceDetailDto, WorkspaceUpdateInput>(EditingEntityDto);
            
            // A missing embedder or vector store provider is turned into an empty string, so the
            // editor never gets a null provider value.
            if (EditingEntity.EmbedderProvider == null)
                EditingEntity.EmbedderProvider = string.Empty;
            
            if (EditingEntity.VectorStoreProvider == null)
                EditingEntity.VectorStoreProvider = string.Empty;
            
            // Each time the editor opens it starts on the Basics tab with both API key fields
            // masked.
            EditModalSelectedTab = "Basics";
            ShowEditApiKeyPassword = false;
            ShowEditEmbedderApiKeyPassword = false;
            // The provider lists are loaded before the modal is shown. A failure here skips the
            // modal and goes to HandleErrorAsync.
            await LoadProvidersAsync();
            await LoadEmbedderProvidersAsync();
            await LoadVectorStoreProvidersAsync();
            await InvokeAsync(ShowEditWorkspaceModalAsync);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private Task ShowEditWorkspaceModalAsync()
    {
        // If no modal reference is set, a completed task is returned, so nothing is shown.
        return WorkspaceSettingsModal?.Show() ?? Task.CompletedTask;
    }

    private async Task RemoveLocalStorageItemAsync(string key)
    {
        await LocalStorageService.RemoveItemAsync(key);
    }

    private async Task StartRenameAsync(string chatId, string currentName)
    {
        // The chat being renamed becomes the current chat first.
        await ActivateChatAsync(chatId);
        RenamingChatId = chatId;
        _editingChatName = currentName;
        await InvokeAsync(StateHasChanged);

        // The name input reference may not be set yet, in which case focusing is skipped.
        if (_editingChatNameInput != null)
        {
            await _editingChatNameInput.Focus(true);
        }
    }

    private async Task CommitRenameChatAsync()
    {
        if (string.IsNullOrEmpty(RenamingChatId))
            return;

        var chat = _chats.FirstOrDefault(x => x.Id == RenamingChatId);
        if (chat != null)
        {
            // A blank entry keeps the chat's old name. Otherwise the name is trimmed, so "  Plans
            // " is stored as "Plans".
            if (string.IsNullOrWhiteSpace(_editingChatName))
            {
                _editingChatName = chat.Name;
            }
            else
            {
                chat.Name = _editingChatName.Trim();

                // Chats that are not persisted are renamed in memory only.
                if (chat.IsPersisted)
                {
                    await SaveChatListAsync();
                }
            }
        }

        // Rename mode is always cleared, even when no chat matches the id.
        RenamingChatId = null;
        _editingChatNameInput = null;
        await InvokeAsync(StateHasChanged);
    }

    private async Task SaveChatListAsync()
    {
        var storageKey = GetChatListStorageKey();
        // Only persisted chats with a non-blank id are written, so unsaved chats are left out of
        // the stored list.
        var chatsToSave = _chats
            .Where(chat => chat.IsPersisted && !string.IsNullOrWhiteSpace(chat.Id))
            .ToList();
        var serializedChats = JsonSerializer.Serialize(chatsToSave);
        await SetLocalStorageItemAsync(storageKey, serializedChats);
    }

    private async Task SetLocalStorageItemAsync(string key, string value)
    {
        await LocalStorageService.SetItemAsync(key, value);
    }

    private async Task ActivateChatAsync(string id)
    {
        _currentChatId = id;
        if (_chatClientChat != null)
        {
            // The chat client, if one is present, is told to switch to the same conversation.
            await _chatClientChat.SwitchConversationAsync(id);
        }

        await InvokeAsync(StateHasChanged);
    }
}
