using System;
using Blazorise;
using Volo.AIManagement.McpServers;
using Volo.Abp.BlazoriseUI;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

[Authorize("AIManagement.McpServers")]
public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
}
