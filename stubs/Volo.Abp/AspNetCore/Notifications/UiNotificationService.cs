// Stand-in for the framework's notification service: short messages shown as toasts by
// UiNotificationAlert (which the host's layout holds).
namespace Volo.Abp.AspNetCore.Components.Notifications;

/// <summary>
/// The methods take no options argument in this stub, unlike ABP's notification service, whose
/// methods also accept an options callback.
/// </summary>
public interface IUiNotificationService
{
    Task Info(string message, string? title = null);

    Task Success(string message, string? title = null);

    Task Warn(string message, string? title = null);

    Task Error(string message, string? title = null);
}

public enum UiNotificationType { Info, Success, Warning, Error }

public record UiNotification(UiNotificationType Type, string Message, string? Title);

public class UiNotificationService : IUiNotificationService
{
    /// <summary>Raised for each notification; UiNotificationAlert shows it.</summary>
    public event Func<UiNotification, Task>? NotificationReceived;

    public Task Info(string message, string? title = null) => NotifyAsync(UiNotificationType.Info, message, title);

    public Task Success(string message, string? title = null) => NotifyAsync(UiNotificationType.Success, message, title);

    public Task Warn(string message, string? title = null) => NotifyAsync(UiNotificationType.Warning, message, title);

    public Task Error(string message, string? title = null) => NotifyAsync(UiNotificationType.Error, message, title);

    private Task NotifyAsync(UiNotificationType type, string message, string? title) =>
        NotificationReceived?.Invoke(new UiNotification(type, message, title)) ?? Task.CompletedTask;
}
