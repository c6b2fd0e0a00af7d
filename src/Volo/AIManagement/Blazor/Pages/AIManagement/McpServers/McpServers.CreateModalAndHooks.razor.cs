/*
 * Configures the create flow of the MCP server CRUD page: the toolbar and row actions are left
 * empty, and the delete confirmation names the server. Opening the create modal is guarded so
 * overlapping clicks start it only once. When the modal shows, old validation errors are cleared
 * and the tab is chosen from the entity's transport type. Changing the transport type later moves
 * the user off a tab that no longer applies.
 */
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.Localization;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
    /// <summary>
    /// Adds no toolbar items, so the page toolbar stays empty.
    /// </summary>
    protected override ValueTask SetToolbarItemsAsync()
    {
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// The server name fills the placeholder of the localized confirmation text.
    /// </summary>
    protected override string GetDeleteConfirmationMessage(McpServerDto entity)
    {
        return L["McpServerDeletionConfirmationMessage", entity.Name];
    }

    /// <summary>
    /// Errors left from an earlier attempt are cleared first; any transport type other than Stdio
    /// opens on the HTTP tab.
    /// </summary>
    protected async Task OnCreateModalShowingAsync()
    {
        await CreateValidationsRef.ClearAll();
        
        if (NewEntity.TransportType == McpServerTransportType.Stdio)
        {
            CreateModalSelectedTab = "StdioConfiguration";
        }
        else
        {
            CreateModalSelectedTab = "HttpConfiguration";
        }
    }

    /// <summary>
    /// Registers no entity actions, so rows get no action menu entries.
    /// </summary>
    protected override ValueTask SetEntityActionsAsync()
    {
        return ValueTask.CompletedTask;
    }

    protected override async Task OpenCreateModalAsync()
    {
        // A second click while the modal is still opening returns here and does nothing.
        if (IsCreateInProgress)
        {
            return;
        }
        
        IsCreateInProgress = true;
        
        // Re-renders before the await so the busy state is visible while the modal opens.
        await InvokeAsync(StateHasChanged);
        
        try
        {
            await OpenFreshCreateModalAsync();
        }
        finally
        {
            // Runs in finally so the guard is released even if opening the modal throws.
            IsCreateInProgress = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    protected virtual async Task OnCreateTransportTypeChangedAsync(McpServerTransportType newTransportType)
    {
        // The old value is kept because the tab logic below compares old and new types.
        var currentTransportType = NewEntity.TransportType;
        NewEntity.TransportType = newTransportType;

        // Clear validation errors after the transport type has changed,
        // otherwise losing the fields will cause validation errors annoying the user.
        if (CreateValidationsRef is not null)
        {
            await CreateValidationsRef.ClearAll();
        }

        // Handle tab switching logic when transport type changes
        if (currentTransportType == McpServerTransportType.Stdio && newTransportType != McpServerTransportType.Stdio)
        {
            // Changed from Stdio to Http - switch from StdioConfiguration tab
            if (CreateModalSelectedTab == "StdioConfiguration")
            {
                // Only the Stdio tab is moved; a user on any other tab stays there.
                CreateModalSelectedTab = "HttpConfiguration";
            }
        }
        else if (currentTransportType != McpServerTransportType.Stdio && newTransportType == McpServerTransportType.Stdio)
        {
            // Changed from Http to Stdio - switch from HttpConfiguration/Authentication tabs
            if (CreateModalSelectedTab == "HttpConfiguration" || CreateModalSelectedTab == "Authentication")
            {
                CreateModalSelectedTab = "StdioConfiguration";
            }
        }

        // Re-renders so the changed tab and transport fields show; an HTTP-to-HTTP change keeps
        // the current tab.
        await InvokeAsync(StateHasChanged);
    }
}
