/*
 * Opens the page's settings and upload modals, each by first requesting a re-render and then
 * showing the modal only when its reference is set.
 */
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.WorkspaceDataSources;

public partial class WorkspaceDataSources : AIManagementComponentBase
{
    private async Task ShowSettingsModalAsync()
    {
        StateHasChanged();

        // When the reference is null the call does nothing, so no modal appears.
        if (SettingsModal is not null)
        {
            await SettingsModal.Show();
        }
    }

    private async Task ShowUploadModalAsync()
    {
        StateHasChanged();

        // Same null guard as the settings modal.
        if (UploadModal is not null)
        {
            await UploadModal.Show();
        }
    }
}
