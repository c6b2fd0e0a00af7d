/*
 * Configures the MCP server CRUD page with its localization resource, mapping context and create,
 * update and delete permission names, then saves new or edited servers through the app service.
 * Both save paths validate the form first. They then turn three optional text fields into trimmed
 * strings or null and call the service. Next they show the first returned warning, then hide the
 * modal, clear validation, rerender and reload the list. Any exception goes to the shared error
 * handler.
 */
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Localization;
using Volo.AIManagement.Permissions;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.UI;
using Volo.Abp.ObjectMapping;
using Blazorise.DataGrid;
using Microsoft.Extensions.Localization;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
    public McpServers()
    {
        LocalizationResource = typeof(AIManagementResource);
        ObjectMapperContext = typeof(AIManagementBlazorModule);
        CreatePolicyName = AIManagementPermissions.McpServers.Create;
        UpdatePolicyName = AIManagementPermissions.McpServers.Update;
        DeletePolicyName = AIManagementPermissions.McpServers.Delete;
    }

    protected Guid GetEntityIdFromEntityDto(McpServerDto entity) => entity.Id;

    protected override async Task CreateEntityAsync()
    {
        try
        {
            // Failing validation returns here, so nothing is sent and the modal stays open.
            if (!await CreateValidationsRef.ValidateAll())
            {
                return;
            }

            // Blank or whitespace-only input becomes null instead of an empty string, and other
            // input loses surrounding whitespace, e.g. " {\"a\":1} " is sent as "{\"a\":1}".
            NewEntity.Headers = string.IsNullOrWhiteSpace(NewEntity.Headers) ? null : NewEntity.Headers.Trim();
            NewEntity.InputSchema = string.IsNullOrWhiteSpace(NewEntity.InputSchema) ? null : NewEntity.InputSchema.Trim();
            NewEntity.ToolsConfiguration = string.IsNullOrWhiteSpace(NewEntity.ToolsConfiguration) ? null : NewEntity.ToolsConfiguration.Trim();

            var createResult = await AppService.CreateAsync(NewEntity);

            // A null result skips the warning. When several warnings come back, only the first is
            // shown, and it is used as a localization key.
            if (createResult != null && createResult.Warnings.Count > 0)
            {
                await Message.Warn(L[createResult.Warnings.FirstOrDefault()]);
            }

            // The modal closes and validation clears only after a successful call; the list is
            // then reloaded so the grid includes the saved server.
            await CreateModal.Hide();
            await CreateValidationsRef.ClearAll();
            await InvokeAsync(StateHasChanged);
            await GetEntitiesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected override async Task UpdateEntityAsync()
    {
        try
        {
            if (!await EditValidationsRef.ValidateAll())
            {
                return;
            }

            // Applies the same normalization as creation to the edited copy before it is sent with
            // EditingEntityId.
            EditingEntity.Headers = string.IsNullOrWhiteSpace(EditingEntity.Headers) ? null : EditingEntity.Headers.Trim();
            EditingEntity.InputSchema = string.IsNullOrWhiteSpace(EditingEntity.InputSchema) ? null : EditingEntity.InputSchema.Trim();
            EditingEntity.ToolsConfiguration = string.IsNullOrWhiteSpace(EditingEntity.ToolsConfiguration) ? null : EditingEntity.ToolsConfiguration.Trim();

            var updateResult = await AppService.UpdateAsync(EditingEntityId, EditingEntity);

            if (updateResult != null && updateResult.Warnings.Count > 0)
            {
                await Message.Warn(L[updateResult.Warnings.FirstOrDefault()]);
            }

            await EditModal.Hide();
            await EditValidationsRef.ClearAll();
            await InvokeAsync(StateHasChanged);
            await GetEntitiesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task CloseTestConnectionModalAsync()
    {
        await TestConnectionModal.Hide();
        // The result is cleared after hiding, so the next opening starts without the previous
        // test's result.
        TestConnectionResult = null;
    }

    protected virtual string FormatJsonSchema(System.Text.Json.JsonElement? schema)
    {
        // A missing schema yields an empty string rather than the text "null".
        if (!schema.HasValue)
        {
            return string.Empty;
        }

        // Serializes with indentation, so the schema displays as multi-line JSON.
        return System.Text.Json.JsonSerializer.Serialize(schema.Value, new System.Text.Json.JsonSerializerOptions
        {
            WriteIndented = true
        });
    }
}
