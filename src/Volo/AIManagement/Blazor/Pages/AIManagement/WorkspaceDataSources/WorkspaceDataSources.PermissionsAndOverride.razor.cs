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
    /// The markup shows or hides each action button from these flags, so buttons stay hidden until
    /// this has run and the page re-renders.
    /// </summary>
    private async Task LoadPermissionsForAction()
    {
        var policyNames = new string?[] {
            "AIManagement.WorkspaceDataSources.Create",
            "AIManagement.WorkspaceDataSources.Delete",
            "AIManagement.WorkspaceDataSources.Download",
            "AIManagement.WorkspaceDataSources.ReIndex",
            "AIManagement.Workspaces.Update",
            "AIManagement.Workspaces.Playground",
        };

        // Each flag reads the policy at a fixed index in policyNames, so reordering or inserting
        // an entry there silently swaps permissions; keep both lists in the same order.
        HasCreatePermission = await AuthorizationService.IsGrantedAsync(policyNames.ElementAt(0)!);
        HasDeletePermission = await AuthorizationService.IsGrantedAsync(policyNames.ElementAt(1)!);
        HasDownloadPermission = await AuthorizationService.IsGrantedAsync(policyNames.ElementAt(2)!);
        HasReIndexPermission = await AuthorizationService.IsGrantedAsync(policyNames.ElementAt(3)!);
        HasUpdateWorkspacePermission = await AuthorizationService.IsGrantedAsync(policyNames.ElementAt(4)!);
        HasPlaygroundPermission = await AuthorizationService.IsGrantedAsync(policyNames.ElementAt(5)!);
    }

    private async Task OnOverrideSystemConfigurationClickedAsync(bool value)
    {
        // The markup's fieldset is disabled while this flag is false, so setting it here and
        // re-rendering unlocks or locks the configuration table right away.
        EditingEntity!.OverrideSystemConfiguration = value;
        await InvokeAsync(StateHasChanged);
    }
}
