/*
 * Holds the menu item names, each built as GroupName plus a suffix; the contributor also uses them
 * as permission names.
 */
namespace Volo.AIManagement.Blazor.Navigation;

public class AIManagementMenus
{
    public const string GroupName = "AIManagement";

    public const string Workspaces = GroupName + ".Workspaces";
    public const string McpServers = GroupName + ".McpServers";
}
