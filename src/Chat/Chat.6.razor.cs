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
    /// <summary>
    /// Re-renders before showing so the modal's markup reflects the latest state; the null check
    /// skips showing when the modal reference is not yet bound.
    /// </summary>
    private async Task OpenMcpServerConnectionModalAsync()
    {
        StateHasChanged();
        if (McpServerConnectionModal is not null)
        {
            await McpServerConnectionModal.Show();
        }
    }

    /// <summary>
    /// The Connect button stays disabled while SelectedMcpServerId is Guid.Empty or a connection is
    /// in progress.
    /// </summary>
    private async Task OpenSelectMcpServerModalAsync()
    {
        StateHasChanged();
        if (SelectMcpServerModal is not null)
        {
            await SelectMcpServerModal.Show();
        }
    }

    /// <summary>
    /// Same order as the other openers: re-render first, then show if the reference exists.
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
