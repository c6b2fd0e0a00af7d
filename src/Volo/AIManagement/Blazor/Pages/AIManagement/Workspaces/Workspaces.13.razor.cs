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
}
