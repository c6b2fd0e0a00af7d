using System;
using Blazorise;
using Volo.AIManagement.Blazor.Localization;
using Volo.AIManagement.McpServers;
using Volo.Abp.BlazoriseUI;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

[Authorize("AIManagement.McpServers")]
public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
    /// <summary>
    /// Both the create and edit modals use this as the Endpoint field's validator, so any rule
    /// added here applies to both forms.
    /// </summary>
    private void ValidateEditEndpoint(ValidatorEventArgs? e)
    {
    }
}
