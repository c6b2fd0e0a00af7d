namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

public partial class Chat
{
}
