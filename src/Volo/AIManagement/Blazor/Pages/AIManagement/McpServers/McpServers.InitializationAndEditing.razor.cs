/*
 * Drives the edit and connection-test flows of the MCP server management page on top of the ABP
 * CRUD page base. Initialization sets localization, object mapping, default sorting and the
 * create, update and delete permission policies before the base page loads. SetToEditAsync loads a
 * server's full details into the editable input. OnEditTransportTypeChangedAsync keeps the edit
 * modal's selected tab valid when the transport changes. TestMcpServer runs a connection test and
 * keeps its outcome for display, and the handlers request a re-render after changing state.
 */
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.BlazoriseUI;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Blazorise;
using System;
using Microsoft.AspNetCore.Components.Web;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
    protected async Task SetToEditAsync(McpServerDto entity)
    {
        try
        {
            // Clears validation messages left from an earlier edit before new values load; the
            // reference is null until the modal has rendered.
            if (EditValidationsRef != null) await EditValidationsRef.ClearAll();
            EditingEntityId = entity.Id;
            // Fetches the detail DTO by id instead of using the list row, then maps it into the
            // update input the form binds to.
            var mcpServerDetail = await AppService.GetAsync(EditingEntityId);
            EditingEntity = ObjectMapper.Map<McpServerDetailDto, McpServerUpdateInput>(mcpServerDetail);
            
            // Reset to first tab (TransportType is always on BasicInformation tab)
            EditModalSelectedTab = "BasicInformation";
            // Reopening the modal always starts with the API key masked.
            ShowEditApiKeyPassword = false;
            
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        LocalizationResource = typeof(AIManagementResource);
        ObjectMapperContext = typeof(AIManagementBlazorModule);

        // Newest servers are listed first by default.
        CurrentSorting = "CreationTime DESC";
        CreatePolicyName = AIManagementPermissions.McpServers.Create;
        UpdatePolicyName = AIManagementPermissions.McpServers.Update;
        DeletePolicyName = AIManagementPermissions.McpServers.Delete;

        // Called last so the base page already has these settings when it starts.
        await base.OnInitializedAsync();
    }

    private async Task TestMcpServer(McpServerDto entity)
    {
        try
        {
            // The id marks which row the test belongs to, and the earlier result is cleared first
            // so a stale outcome is not shown while the new test runs.
            TestingMcpServerId = entity.Id;
            TestConnectionResult = null;
            IsTestingConnection = true;
            await InvokeAsync(StateHasChanged);

            // The second render after this await clears the testing state and shows the result.
            TestConnectionResult = await AppService.TestConnectionAsync(TestingMcpServerId);
            IsTestingConnection = false;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            IsTestingConnection = false;
            // A thrown exception is shown as a failed test result carrying the exception message,
            // not passed to the page's error handler.
            TestConnectionResult = new McpServerTestConnectionResultDto
            {
                Success = false,
                ErrorMessage = ex.Message
            };
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task OnEditTransportTypeChangedAsync(McpServerTransportType newTransportType)
    {
        // The old value is captured before it is overwritten so the tab rules below can compare
        // both sides.
        var oldTransportType = EditingEntity.TransportType;
        EditingEntity.TransportType = newTransportType;

        if (EditValidationsRef != null)
        {
            await EditValidationsRef.ClearAll();
        }

        // Handle tab navigation based on transport type change
        if (oldTransportType == McpServerTransportType.Stdio && newTransportType != McpServerTransportType.Stdio)
        {
            // Stdio -> Http/Sse: If on StdioConfiguration tab, move to HttpConfiguration
            if (EditModalSelectedTab == "StdioConfiguration")
            {
                // For example, switching from Stdio to Http while viewing StdioConfiguration lands
                // on HttpConfiguration; switching from Http to Sse changes no tab, since neither
                // side is Stdio.
                EditModalSelectedTab = "HttpConfiguration";
            }
        }
        else if (oldTransportType != McpServerTransportType.Stdio && newTransportType == McpServerTransportType.Stdio)
        {
            // Http/Sse -> Stdio: If on HttpConfiguration or Authentication tab, move to StdioConfiguration
            if (EditModalSelectedTab == "HttpConfiguration" || EditModalSelectedTab == "Authentication")
            {
                EditModalSelectedTab = "StdioConfiguration";
            }
        }

        // Soft refresh - tab content will conditionally show based on new transport type
        await InvokeAsync(StateHasChanged);
    }
}
