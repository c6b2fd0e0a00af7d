using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using Volo.Abp.AspNetCore.Components;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.ObjectMapping;
using Volo.Abp.PermissionManagement.Blazor.Components;
using Volo.Abp.UI.Navigation;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize("AIManagement.Workspaces")]
public partial class Workspaces
{
    protected ResourcePermissionManagementModal PermissionManagementModal { get; set; }
    protected Modal DuplicateModal { get; set; }
    protected Validations DuplicateValidationsRef;
    /// <summary>
    /// The duplicate form binds Name on this and uses it as the validation model, so it must be
    /// non-null whenever that form renders.
    /// </summary>
    protected WorkspaceDuplicateInput DuplicatingEntity { get; set; }
    /// <summary>
    /// The connection modal reads Count and iterates this list with no null check, so it must be
    /// assigned before that markup renders. An empty list shows the "no servers connected" alert.
    /// </summary>
    protected List<WorkspaceMcpServerDto> WorkspaceMcpServers { get; set; }
}
