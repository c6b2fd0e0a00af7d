using System;
using Blazorise;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Volo.Abp.BlazoriseUI;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

[Authorize("AIManagement.McpServers")]
public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid,
    McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
}
