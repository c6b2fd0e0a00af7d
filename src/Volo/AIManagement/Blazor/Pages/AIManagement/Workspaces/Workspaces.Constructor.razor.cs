/*
 * Sets up permission checks for the workspace CRUD page: opening it requires the default
 * workspaces permission, and the constructor gives the ABP CRUD base page separate policies to
 * check for create, update and delete.
 */
using System;
using System.Collections.Generic;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Localization;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize(AIManagementPermissions.Workspaces.Default)]
public partial class Workspaces : AbpCrudPageBase<
    IWorkspaceAppService,
    WorkspaceDetailDto,
    WorkspaceDto,
    Guid,
    WorkspaceGetListInput,
    WorkspaceCreateInput,
    WorkspaceUpdateInput>
{
    /// <summary>
    /// The policy names are set in the constructor so they are in place before the base page checks
    /// them.
    /// </summary>
    public Workspaces()
    {
        CreatePolicyName = AIManagementPermissions.Workspaces.Create;
        UpdatePolicyName = AIManagementPermissions.Workspaces.Update;
        DeletePolicyName = AIManagementPermissions.Workspaces.Delete;
    }
}
