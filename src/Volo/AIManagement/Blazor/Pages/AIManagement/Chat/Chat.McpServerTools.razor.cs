using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Volo.AIManagement.Client.Blazor.Components;
using Volo.AIManagement.McpServers;
using Microsoft.JSInterop;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

public partial class Chat : AIManagementComponentBase
{
    protected McpServerTestConnectionResultDto? McpServerToolsResult { get; set; }

    /// <summary>
    /// Reads the tools of a connected server by connecting to it, then shows them.
    /// </summary>
    private async Task ShowMcpServerToolsAsync(Volo.AIManagement.Workspaces.WorkspaceMcpServerDto mcpServerConnection)
    {
        try
        {
            McpServerToolsResult = await McpServerAppService.TestConnectionAsync(mcpServerConnection.McpServerId);
            await OpenMcpServerToolsModalAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Re-renders first, then shows the modal if its reference exists.
    /// </summary>
    private async Task OpenMcpServerToolsModalAsync()
    {
        StateHasChanged();
        if (McpServerToolsModal is not null)
        {
            await McpServerToolsModal.Show();
        }
    }
}
