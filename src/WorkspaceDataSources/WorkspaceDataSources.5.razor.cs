using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Authorization;
using Volo.AIManagement.Workspaces;
using Volo.AIManagement.Localization;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.WorkspaceDataSources;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.WorkspaceDataSources;

public partial class WorkspaceDataSources
{
    /// <summary>
    /// Holds whichever settings the current data source type edits; the markup binds straight into
    /// it, so it must be set by OpenEditEntityModalAsync before the modal renders.
    /// </summary>
    protected WorkspaceUpdateInput EditingEntity { get; set; }
    protected List<EmbedderProviderDto> EmbedderProvidersData { get; set; }
    protected bool ShowSettingsApiKeyPassword { get; set; }

    /// <summary>
    /// True for every type except the chat setting, which makes the model name and API key fields
    /// read-only on the rerank form.
    /// </summary>
    protected bool IsProviderFieldDisabled
    {
        get { return _dataSourceType is not Workspace.OpenAISetting; }
    }

    private async Task GetEmbedderProvidersAsync()
    {
        EmbedderProvidersData = (await AppService.GetEmbedderProviderListAsync()).Items.ToList();
    }

    private async Task OpenEditEntityModalAsync()
    {
        var entity = await AppService.GetAsync(WorkspaceId);

        EditingEntity = ObjectMapper.Map<WorkspaceDto, WorkspaceUpdateInput>(entity);
        // Clears errors left from a previous opening so a freshly loaded entity does not show
        // stale messages.
        await EditingEntityValidationsRef.ClearAll();

        await CreateUpdateEntityModal.OpenAsync();
    }

    private async Task SaveEntityAsync()
    {
        if (EditingEntityValidationsRef.ValidateAll() is false)
        {
            return;
        }

        try
        {
            await AppService.SaveSettingsAsync(
                _dataSourceType,
                EditingEntity);

            // The modal closes and the list reloads only after a successful save; on failure the
            // modal stays open with the user's input kept.
            await CreateUpdateEntityModal.CloseAsync();
            await GetEntitiesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task CloseEditEntityModalAsync()
    {
        await CreateUpdateEntityModal.CloseAsync();
    }

    private void ToggleSettingsApiKeyPasswordVisibility()
    {
        ShowSettingsApiKeyPassword = !ShowSettingsApiKeyPassword;
    }

    private async Task CopySettingsApiKeyToClipboardAsync()
    {
        // Always copies ApiKey, also when pressed from the embedding form.
        await JSRuntime.InvokeVoidAsync("copyToClipboard", EditingEntity.ApiKey);

        await Message.Success(L["CopiedToClipboard"]);
    }
}
