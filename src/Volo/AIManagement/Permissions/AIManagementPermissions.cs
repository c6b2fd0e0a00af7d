/*
 * Defines the module's permission names as string constants built by appending segments to the
 * group name; for example, GroupName + ".Workspaces" + ".Create" gives
 * "AIManagement.Workspaces.Create". GetAll gathers the constants of the nested classes by
 * reflection, so a constant added to any nested class is included with no further change.
 * GroupName and ResourceName sit on the outer class, so they are not in that list.
 */
namespace Volo.AIManagement.Permissions;

public static class AIManagementPermissions
{
    public const string GroupName = "AIManagement";

    public const string ResourceName = "Volo.AIManagement.Workspaces.Workspace";

    public static class Workspaces
    {
        public const string Default = GroupName + ".Workspaces";
        public const string Create = Default + ".Create";
        public const string Update = Default + ".Update";
        public const string Delete = Default + ".Delete";
        public const string Playground = Default + ".Playground";
        public const string ManagePermissions = Default + ".ManagePermissions";
    }

    public static class McpServers
    {
        public const string Default = GroupName + ".McpServers";
        public const string Create = Default + ".Create";
        public const string Update = Default + ".Update";
        public const string Delete = Default + ".Delete";
    }

    /// <summary>
    /// Unlike the other groups, data sources have no Update permission; Download and ReIndex are
    /// separate permissions.
    /// </summary>
    public static class WorkspaceDataSources
    {
        public const string Default = GroupName + ".WorkspaceDataSources";
        public const string Create = Default + ".Create";
        public const string Delete = Default + ".Delete";
        public const string Download = Default + ".Download";
        public const string ReIndex = Default + ".ReIndex";
    }

    /// <summary>Every permission name above; the host grants them to its local user.</summary>
    public static string[] GetAll() =>
        typeof(AIManagementPermissions).GetNestedTypes()
            .SelectMany(t => t.GetFields())
            .Where(f => f.IsLiteral)
            .Select(f => (string)f.GetRawConstantValue()!)
            .ToArray();
}
