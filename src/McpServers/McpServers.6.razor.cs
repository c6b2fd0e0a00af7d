using System;
using System.Threading.Tasks;
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.ObjectMapping;
using Volo.AIManagement.McpServers;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

[Authorize("AIManagement.McpServers")]
[Route("/ai-management/mcp-servers")]
public partial class McpServers
{
    /// <summary>
    /// Runs when the edit form's transport select changes. It stores the new type, then clears
    /// fields; Headers is cleared whichever type is chosen.
    /// </summary>
    private Task OnEditTransportTypeChanged(McpServerTransportType transportType)
    {
        EditingEntity.TransportType = transportType;

        if (transportType == McpServerTransportType.Stdio)
        {
            Command = null;
            Arguments = null;
            EditingEntity.WorkingDirectory = null;
            EditingEntity.Headers = null;
        }
        else
        {
            EditingEntity.EnvironmentVariables = null;
            EditingEntity.Headers = null;
        }

        return Task.CompletedTask;
    }

    private void ValidateEditCommand(ValidatorEventArgs e)
    {
        // A null value is treated as empty, and trimming makes whitespace-only input count as
        // missing.
        var command = ((string?)e.Value ?? string.Empty).Trim();
        // A command is required only for the Stdio transport; for any other transport this
        // validator always reports success.
        e.Status = EditingEntity.TransportType == McpServerTransportType.Stdio && command.IsNullOrWhiteSpace()
            ? ValidationStatus.Error
            : ValidationStatus.Success;
    }
}
