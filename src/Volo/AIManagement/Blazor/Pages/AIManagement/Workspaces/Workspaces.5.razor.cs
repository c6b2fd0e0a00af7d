using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize("AIManagement.Workspaces")]
public partial class Workspaces : AbpCrudPageBase<
    IWorkspaceAppService,
    WorkspaceDetailDto,
    WorkspaceDto,
    System.Guid,
    WorkspaceGetListInput,
    WorkspaceCreateInput,
    WorkspaceUpdateInput>
{
}
