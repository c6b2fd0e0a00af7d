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

[Authorize("AIManagement.McpServers")]
public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
    protected Modal TestConnectionModal { get; set; }
    protected bool IsTestingConnection { get; set; }
    protected McpServerTestConnectionResultDto TestConnectionResult { get; set; }

    public McpServers() : base()
    {
        // These policy names decide whether the create, edit and delete actions are visible.
        LocalizationResource = typeof(AIManagementResource);
        ObjectMapperContext = typeof(AIManagementBlazorModule);
        CreatePolicyName = AIManagementPermissions.McpServers.Create;
        UpdatePolicyName = AIManagementPermissions.McpServers.Update;
        DeletePolicyName = AIManagementPermissions.McpServers.Delete;
    }

    protected override Guid GetEntityIdFromEntityDto(McpServerDto entity) => entity.Id;

    protected override async Task OpenCreateModalAsync()
    {
        await base.OpenCreateModalAsync();
        // The page is re-rendered before Show so the modal binds to the freshly reset
        // EditingEntity.
        StateHasChanged();
        await CreateModal.Show();
    }

    protected override async Task OpenEditModalAsync(McpServerDto entity)
    {
        await base.OpenEditModalAsync(entity);
        // The page is re-rendered so the edit form shows the selected row's values before it
        // opens.
        StateHasChanged();
        await EditModal.Show();
    }

    protected override async Task CreateEntityAsync()
    {
        try
        {
            Animate(AnimationTarget.Create, AnimationType.Start);
            // Whitespace-only text becomes null and other text is trimmed, so "  {...} " is sent
            // as "{...}" and a blank box is sent as no value.
            EditingEntity.CustomHeaders = string.IsNullOrWhiteSpace(EditingEntity.CustomHeaders) ? null : EditingEntity.CustomHeaders.Trim();
            EditingEntity.InputSchema = string.IsNullOrWhiteSpace(EditingEntity.InputSchema) ? null : EditingEntity.InputSchema.Trim();
            EditingEntity.ToolsConfiguration = string.IsNullOrWhiteSpace(EditingEntity.ToolsConfiguration) ? null : EditingEntity.ToolsConfiguration.Trim();

            var createResult = await AppService.CreateAsync(EditingEntity);

            if (createResult != null && createResult.Warnings.Count > 0)
            {
                // Only the first warning is shown, and it is used as a localization key rather
                // than as display text.
                UiMessageService.Warn(L[createResult.Warnings.FirstOrDefault()]);
            }

            await CreateModal.Hide();
            await SetBreadcrumbItemsAsync();
            await ClearCreateFormAsync();
            await InvokeAsync(StateHasChanged);
            await GetEntitiesAsync();
            Animate(AnimationTarget.Create, AnimationType.Stop);
        }
        finally
        {
            Animate(AnimationTarget.Create, AnimationType.Stop);
        }
    }

    protected override async Task UpdateEntityAsync()
    {
        Animate(AnimationTarget.Update, AnimationType.Start);

        await HandleErrorsAsync(async () =>
        {
            try
            {
                Animate(AnimationTarget.Update, AnimationType.Start);
                EditingEntity.CustomHeaders = string.IsNullOrWhiteSpace(EditingEntity.CustomHeaders) ? null : EditingEntity.CustomHeaders.Trim();
                EditingEntity.InputSchema = string.IsNullOrWhiteSpace(EditingEntity.InputSchema) ? null : EditingEntity.InputSchema.Trim();
                EditingEntity.ToolsConfiguration = string.IsNullOrWhiteSpace(EditingEntity.ToolsConfiguration) ? null : EditingEntity.ToolsConfiguration.Trim();

                var updateResult = await AppService.UpdateAsync(SelectedEntity.Id, EditingEntity);

                if (updateResult != null && updateResult.Warnings.Count > 0)
                {
                    UiMessageService.Warn(L[updateResult.Warnings.FirstOrDefault()]);
                }

                await EditModal.Hide();
                await SetBreadcrumbItemsAsync();
                await ClearEditFormAsync();
                await InvokeAsync(StateHasChanged);
                await GetEntitiesAsync();
            }
            finally
            {
                Animate(AnimationTarget.Update, AnimationType.Stop);
            }
        });
    }

    protected virtual async Task OpenTestConnectionModalAsync(McpServerDto entity)
    {
        // SetEditEntityAsync fills SelectedEntity, and the test below reads its settings from it,
        // so the test uses the saved row values and not any unsaved form edits.
        await SetEditEntityAsync(entity);
        // Clearing the old result and raising the flag before Show makes the modal open on the
        // spinner rather than on the previous server's outcome.
        TestConnectionResult = null;
        IsTestingConnection = true;
        StateHasChanged();
        await TestConnectionModal.Show();

        try
        {
            TestConnectionResult = await AppService.TestConnectionAsync(new McpServerTestConnectionInput
            {
                TransportType = SelectedEntity.TransportType,
                Url = SelectedEntity.Url,
                CustomHeaders = SelectedEntity.CustomHeaders,
                InputSchema = SelectedEntity.InputSchema,
                ToolsConfiguration = SelectedEntity.ToolsConfiguration,
                AllToolsAllowed = SelectedEntity.AllToolsAllowed,
                AllToolsApprovalRequired = SelectedEntity.AllToolsApprovalRequired,
                TimeoutSeconds = SelectedEntity.TimeoutSeconds,
            });
        }
        catch (Exception ex)
        {
            // A thrown exception becomes a failed result, so the modal shows the message instead
            // of the error leaving the page; the name fields come from the selected row.
            TestConnectionResult = new McpServerTestConnectionResultDto
            {
                Success = false,
                ServerName = SelectedEntity.Name,
                DisplayName = SelectedEntity.DisplayName,
                ErrorMessage = ex.Message
            };
        }
        finally
        {
            // This runs on success and on failure, so the spinner always gives way to a result.
            IsTestingConnection = false;
            StateHasChanged();
        }
    }

    protected virtual async Task CloseTestConnectionModalAsync()
    {
        await TestConnectionModal.Hide();
        // The result is reset after hiding so the next open starts empty.
        TestConnectionResult = null;
    }

    protected virtual bool HasParametersSchema(McpServerToolDto tool)
    {
        // Only a JSON object counts as a schema; a null, array or scalar value gets no parameters
        // button.
        return tool.ParametersSchema is not null && tool.ParametersSchema.Value.ValueKind == System.Text.Json.JsonValueKind.Object;
    }

    protected virtual string FormatJsonSchema(System.Text.Json.JsonElement? schema)
    {
        if (!schema.HasValue)
        {
            // With no schema there is nothing to format, so an empty block is rendered.
            return string.Empty;
        }

        // Indented output keeps the schema readable inside the preformatted block.
        return System.Text.Json.JsonSerializer.Serialize(schema.Value, new System.Text.Json.JsonSerializerOptions
        {
            WriteIndented = true
        });
    }
}
