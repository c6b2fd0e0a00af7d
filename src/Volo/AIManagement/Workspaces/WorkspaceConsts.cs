/*
 * Holds the maximum length of a workspace description, in characters.
 */
namespace Volo.AIManagement.Workspaces;

public static class WorkspaceConsts
{
    public const int MaxDescriptionLength = 1024;
}
