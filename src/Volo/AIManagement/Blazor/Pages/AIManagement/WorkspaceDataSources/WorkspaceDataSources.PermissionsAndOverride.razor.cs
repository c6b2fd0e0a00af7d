/*
 * Part of the workspace data sources page: it reads the current user's grants into permission
 * flags and applies the override-system-configuration toggle to the entity being edited.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Blazorise;
using Blazorise.DataGrid;
using System;
using System.Threading.Tasks;
using System.Linq;
using Volo.Abp.AspNetCore.Components.Web.Theming.Routing;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;
using System.Linq.Expressions;
using Volo.AIManagement.WorkspaceDataSources;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.WorkspaceDataSources;

[Authorize("AIManagement.WorkspaceDataSources")]
public partial class WorkspaceDataSources
{
    /// <summary>
    /// Each grant check is awaited in turn and stored in its own flag; the last two check
    /// workspace-level permissions rather than data-source ones.
    /// </summary>
    private async Task LoadPermissionsAsync()
    {
        HasCreatePermission = await AuthorizationService.IsGrantedAsync("AIManagement.WorkspaceDataSources.Create");
        HasDeletePermission = await AuthorizationService.IsGrantedAsync("AIManagement.WorkspaceDataSources.Delete");
        HasDownloadPermission = await AuthorizationService.IsGrantedAsync("AIManagement.WorkspaceDataSources.Download");
        HasReIndexPermission = await AuthorizationService.IsGrantedAsync("AIManagement.WorkspaceDataSources.ReIndex");
        HasUpdateWorkspacePermission = await AuthorizationService.IsGrantedAsync("AIManagement.Workspaces.Update");
        HasPlaygroundPermission = await AuthorizationService.IsGrantedAsync("AIManagement.Workspaces.Playground");
    }

    private async Task OnOverrideSystemConfigurationClickedAsync(bool value)
    {
        EditingEntity.OverrideSystemConfiguration = value;
        // Re-renders through InvokeAsync so the change shows even if the handler runs outside the
        // renderer's synchronization context.
        await InvokeAsync(StateHasChanged);
    }
}
