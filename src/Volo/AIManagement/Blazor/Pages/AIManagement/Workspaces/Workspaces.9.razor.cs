namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces
{
}
