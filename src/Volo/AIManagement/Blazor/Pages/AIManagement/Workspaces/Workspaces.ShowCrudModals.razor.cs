using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Components.Web.Theming.Routing;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.Application.Dtos;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.Content;
using Volo.Abp.Localization;
using Volo.Abp.AspNetCore.Components.Web.Theming.Layout;
using Microsoft.Extensions.Localization;
using Volo.Abp.AspNetCore.Components;
using Volo.Abp;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.Workspaces;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize(AIManagementPermissions.Workspaces.Default)]
public partial class Workspaces
{
    /// <summary>
    /// Shows the create modal; renders first so the modal's bound state is current before it is
    /// shown, and does nothing visible if the modal reference is not yet set.
    /// </summary>
    protected virtual async Task ShowCreateModalAsync()
    {
        StateHasChanged();
        if (CreateModal != null)
        {
            await CreateModal.Show();
        }
    }

    /// <summary>
    /// Only a re-render and showing the edit modal happen.
    /// </summary>
    protected virtual async Task ShowEditModalAsync()
    {
        StateHasChanged();
        if (EditModal != null)
        {
            await EditModal.Show();
        }
    }

    /// <summary>
    /// Shows the duplicate modal; the passed entity, which may be null, is not read.
    /// </summary>
    protected async Task ShowDuplicateModalAsync(WorkspaceDto? entity)
    {
        StateHasChanged();
        if (DuplicateModal != null)
        {
            await DuplicateModal.Show();
        }
    }
}
