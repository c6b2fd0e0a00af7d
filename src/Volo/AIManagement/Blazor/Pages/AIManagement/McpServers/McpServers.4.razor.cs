using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

public partial class McpServers
{
}
