/*
 * Saves edits to the chat page's current workspace and defines the shape of a chat list entry.
 * After a successful update, the returned workspace replaces the current one and its MCP servers
 * are reloaded. A rename then forces a full page load at the new workspace URL; otherwise only a
 * re-render is requested.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.AIManagement.Workspaces;
using Volo.AIManagement.McpServers;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

public partial class Chat : AIManagementComponentBase
{
    private async Task UpdateOrNavigateToWorkspaceAsync()
    {
        try
        {
            // Validation is skipped when no validator is bound, and nothing is saved while
            // Workspace is null.
            if ((EditValidations is null || await EditValidations.ValidateAll()) &&
                Workspace is not null)
            {
                var result = await WorkspaceAppService.UpdateAsync(Workspace.Id, EditingEntity);
                var oldName = WorkspaceName;
                var newName = result.Name;
                // The comparison is ordinal, so a case-only rename such as "Docs" to "docs" still
                // counts as a change and navigates.
                var navigationRequired = !string.Equals(oldName, newName, StringComparison.Ordinal);

                Workspace = result;
                
                await LoadWorkspaceMcpServersAsync();
                
                if (navigationRequired)
                {
                    // The route is keyed by name, so after a rename the page is reloaded at the
                    // new name's address.
                    NavigationManager.NavigateTo($"/ai-management/workspaces/{newName}", forceLoad: true);
                }
                else
                {
                    await InvokeAsync(StateHasChanged);
                }
            }
        }
        catch (Exception ex)
        {
            // Failures from validation, the update or the MCP server reload are passed to
            // HandleErrorAsync instead of escaping the handler.
            await HandleErrorAsync(ex);
        }
    }
}

public sealed class ChatListItem
{
    public string? Id { get; set; }
    public string? Name { get; set; }

    /// <summary>
    /// IsPersisted is left out of JSON serialization.
    /// </summary>
    [JsonIgnore]
    public bool IsPersisted { get; set; }
}
