/*
 * Adds page actions for re-indexing several selected data sources at once, uploading several files
 * in turn, and editing the workspace settings in a modal. Re-indexing and a saved settings change
 * both end by reloading the data source list through GetDataSourcesAsync. Uploads pass each file
 * to UploadFileAsync through the SelectedFile and UploadDescription fields. The settings modal
 * must be opened before saving, because opening it fills EditingEntity.
 */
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
    protected List<WorkspaceDataSourceDto> SelectedDataSources { get; set; } = new();

    private async Task OnReIndexSelectedDataSourcesButtonClickedAsync()
    {
        try
        {
            // Data sources are re-indexed one at a time. If one call fails, those before it have
            // already started, and the selection is kept.
            foreach (var dataSource in SelectedDataSources)
            {
                await WorkspaceDataSourceAppService.ReIndexAsync(dataSource.Id);
            }

            // This reads Count before the next line clears the selection, so three selected
            // sources report 3.
            await Notify.Success(L["ReIndexingStarted"].Value.Replace("{Count}", SelectedDataSources.Count.ToString()));
            SelectedDataSources = new();
            await GetDataSourcesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>Each file goes through the checks and the upload of the upload form, without a description.</summary>
    private async Task UploadFilesAsync(IReadOnlyList<IBrowserFile> files)
    {
        foreach (var file in files)
        {
            // UploadFileAsync takes no arguments, so each file is handed over through these
            // fields, and awaiting it finishes one file before the next.
            SelectedFile = file;
            UploadDescription = null;
            await UploadFileAsync();
        }
    }

    /// <summary>The playground chats with the workspace, which draws on all of its data sources.</summary>
    private Task OnPreviewInPlaygroundButtonClickedAsync(WorkspaceDataSourceDto dataSource) => GoToPlaygroundAsync();

    private async Task OpenEditEntityModalAsync()
    {
        var entity = await WorkspaceAppService.GetAsync(WorkspaceId);

        EditingEntity = ObjectMapper.Map<WorkspaceDetailDto, WorkspaceUpdateInput>(entity);
        // This clears validation messages left over from a previous opening of the modal.
        await SettingsValidationsRef.ClearAll();

        await SettingsModal.Show();
    }

    private async Task SaveEntityAsync()
    {
        // If validation fails, nothing is sent and the modal stays open.
        if (await SettingsValidationsRef.ValidateAll() is false)
        {
            return;
        }

        try
        {
            await WorkspaceAppService.UpdateAsync(
                WorkspaceId,
                EditingEntity);

            // The modal closes only after a successful update. On an error it stays open and keeps
            // the entered values.
            await SettingsModal.Hide();
            await GetDataSourcesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task CloseEditEntityModalAsync()
    {
        await SettingsModal.Hide();
    }
}
