// Stand-in for the framework's message service: messages and confirmations shown in a dialog by
// UiMessageAlert (which the host's layout holds); Confirm completes with the user's answer.
namespace Volo.Abp.AspNetCore.Components.Messages;

public interface IUiMessageService
{
    Task Info(string message, string? title = null);

    Task Success(string message, string? title = null);

    Task Warn(string message, string? title = null);

    Task Error(string message, string? title = null);

    Task<bool> Confirm(string message, string? title = null);
}

public enum UiMessageType { Info, Success, Warning, Error, Confirmation }

public class UiMessage
{
    public UiMessage(UiMessageType type, string message, string? title)
    {
        Type = type;
        Text = message;
        Title = title;
    }

    public UiMessageType Type { get; }

    public string Text { get; }

    public string? Title { get; }

    /// <summary>Completes when the user closes the dialog: true for OK/Yes, false for No.</summary>
    public TaskCompletionSource<bool> Answer { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
}

public class UiMessageService : IUiMessageService
{
    private readonly List<UiMessage> _pending = new();
    private Func<UiMessage, Task>? _messageReceived;

    /// <summary>
    /// Raised for each message; UiMessageAlert shows it. A message raised before anything listens (e.g. while
    /// a page loads ahead of the layout's UiMessageAlert) goes to the first listener.
    /// </summary>
    public event Func<UiMessage, Task>? MessageReceived
    {
        add
        {
            _messageReceived += value;
            foreach (var message in _pending)
            {
                value?.Invoke(message);
            }

            _pending.Clear();
        }
        remove => _messageReceived -= value;
    }

    public Task Info(string message, string? title = null) => ShowAsync(UiMessageType.Info, message, title);

    public Task Success(string message, string? title = null) => ShowAsync(UiMessageType.Success, message, title);

    public Task Warn(string message, string? title = null) => ShowAsync(UiMessageType.Warning, message, title);

    public Task Error(string message, string? title = null) => ShowAsync(UiMessageType.Error, message, title);

    public Task<bool> Confirm(string message, string? title = null) => ShowAsync(UiMessageType.Confirmation, message, title);

    private async Task<bool> ShowAsync(UiMessageType type, string message, string? title)
    {
        var uiMessage = new UiMessage(type, message, title);
        if (_messageReceived == null)
        {
            // Nothing shows messages yet: a message waits for the first listener; a confirmation is not given.
            if (type != UiMessageType.Confirmation)
            {
                _pending.Add(uiMessage);
            }

            return type != UiMessageType.Confirmation;
        }

        await _messageReceived(uiMessage);
        return type != UiMessageType.Confirmation || await uiMessage.Answer.Task;
    }
}
