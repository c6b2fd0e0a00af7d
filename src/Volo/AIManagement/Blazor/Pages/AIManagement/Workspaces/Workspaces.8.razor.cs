using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Volo.AIManagement.Workspaces;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.Localization;
using Blazorise;
using Blazorise.DataGrid;
using Volo.AIManagement.Localization;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
}
