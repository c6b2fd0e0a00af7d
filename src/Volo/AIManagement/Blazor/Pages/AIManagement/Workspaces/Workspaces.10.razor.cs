using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using Blazorise;
using Blazorise.DataGrid;
using Volo.AIManagement.Localization;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.Localization;
using Microsoft.Extensions.Options;
using Volo.Abp.AspNetCore.Components.Web.Theming.Layout;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
}
