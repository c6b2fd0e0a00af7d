using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.AI;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.Users;
using Volo.AIManagement.Chats;

namespace Volo.AIManagement.Client.Blazor.Components;

/// <summary>
/// A chat with the model of a workspace. Shows one conversation at a time (the ConversationId
/// parameter, or the one given to CreateConversationAsync / SwitchConversationAsync) and keeps its
/// messages in the browser's local storage, per workspace and user.
/// </summary>
public partial class ChatClientChat
{
    private const string UserRole = "user";
    private const string AssistantRole = "assistant";

    [Inject] protected WorkspaceChatService ChatService { get; set; } = default!;

    [Inject] protected ILocalStorageService LocalStorageService { get; set; } = default!;

    [Inject] protected ICurrentUser CurrentUser { get; set; } = default!;

    [Parameter] public string WorkspaceName { get; set; } = default!;

    [Parameter] public string? ConversationId { get; set; }

    [Parameter] public bool ShowStreamCheckbox { get; set; }

    /// <summary>Whether streaming starts on; the stream checkbox changes it afterwards.</summary>
    [Parameter] public bool UseStreaming { get; set; }

    [Parameter] public string Title { get; set; } = string.Empty;

    /// <summary>Raised when the user sends the first message of a conversation.</summary>
    [Parameter] public EventCallback<FirstMessageEventArgs> OnFirstMessage { get; set; }

    private List<ChatClientMessage> _messages = new();
    private string? _conversationId;
    private string? _conversationIdParameter;
    private bool _useStreaming;
    private string _input = string.Empty;
    private bool _isSending;
    private string? _error;

    protected override void OnInitialized()
    {
        _useStreaming = UseStreaming;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Storage is only reachable once rendered, so a new ConversationId value is loaded here.
        if (ConversationId != _conversationIdParameter)
        {
            _conversationIdParameter = ConversationId;
            if (ConversationId != _conversationId)
            {
                await SwitchConversationAsync(ConversationId);
            }
        }
    }

    /// <summary>Starts an empty conversation under the given id.</summary>
    public Task CreateConversationAsync(string conversationId)
    {
        _conversationId = conversationId;
        _messages = new();
        _error = null;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>Shows the stored messages of the given conversation; null empties the pane.</summary>
    public async Task SwitchConversationAsync(string? conversationId)
    {
        _conversationId = conversationId;
        _messages = new();
        _error = null;
        if (conversationId != null)
        {
            var stored = await LocalStorageService.GetItemAsync(GetHistoryStorageKey(conversationId));
            if (!string.IsNullOrEmpty(stored))
            {
                _messages = JsonSerializer.Deserialize<List<ChatClientMessage>>(stored, JsonSerializerOptions.Web) ?? new();
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    private async Task SendAsync()
    {
        var text = _input.Trim();
        if (text.Length == 0 || _isSending)
        {
            return;
        }

        // Kept apart, so a switch while the answer comes in stores it with its own conversation.
        var conversationId = _conversationId;
        var messages = _messages;
        var isFirstMessage = messages.All(m => m.Role != UserRole);
        _input = string.Empty;
        _error = null;
        _isSending = true;
        messages.Add(new ChatClientMessage { Role = UserRole, Text = text });
        var history = messages
            .Select(m => new ChatMessage(m.Role == UserRole ? ChatRole.User : ChatRole.Assistant, m.Text))
            .ToList();
        var answer = new ChatClientMessage { Role = AssistantRole };
        try
        {
            if (isFirstMessage)
            {
                await OnFirstMessage.InvokeAsync(new FirstMessageEventArgs { ConversationId = conversationId ?? string.Empty, Message = text });
            }

            messages.Add(answer);
            await foreach (var piece in ChatService.ChatAsync(WorkspaceName, history, _useStreaming))
            {
                answer.Text += piece;
                StateHasChanged();
            }
        }
        catch (Exception exception)
        {
            // An unknown workspace, an unreachable model or MCP server: the pane shows why.
            messages.Remove(answer);
            _error = exception.Message;
        }
        finally
        {
            _isSending = false;
        }

        if (conversationId != null)
        {
            await LocalStorageService.SetItemAsync(GetHistoryStorageKey(conversationId), JsonSerializer.Serialize(messages, JsonSerializerOptions.Web));
        }
    }

    /// <summary>The page removes the same key when it deletes the conversation.</summary>
    private string GetHistoryStorageKey(string conversationId) =>
        $"ai-chat-history-{WorkspaceName}-{CurrentUser.Id?.ToString() ?? "anon"}-{conversationId}";

    public class FirstMessageEventArgs
    {
        public string ConversationId { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;
    }

    private class ChatClientMessage
    {
        public string Role { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;
    }
}
