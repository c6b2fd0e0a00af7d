using Volo.AIManagement.WorkspaceDataSources;
using Volo.AIManagement.Localization;
using Volo.Abp.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;
using Blazorise;
using Blazorise.DataGrid;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Application.Dtos;
using Microsoft.Extensions.DependencyInjection;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.WorkspaceDataSources;

public partial class WorkspaceDataSources : AIManagementComponentBase
{
    /// <summary>
    /// Builds the row's action menu in code. Each action always gets a fixed sequence number (0, 4,
    /// 9) so Blazor's diff matches the same component across renders.
    /// </summary>
    RenderFragment EntityActionsTemplate(BaseTemplateContext<WorkspaceDataSourceDto> context) => builder =>
    {
        builder.OpenComponent<EntityAction<WorkspaceDataSourceDto>>(0);
        builder.AddComponentParameter(1, "Text", (string)L["Download"]);
        // The action is still emitted when the permission is missing; Visible only hides it, so
        // the three actions keep the same positions.
        builder.AddComponentParameter(2, "Visible", HasDownloadPermission);
        builder.AddComponentParameter(3, "Clicked", EventCallback.Factory.Create(this, () => DownloadDataSourceAsync(context.Item)));
        builder.CloseComponent();

        builder.OpenComponent<EntityAction<WorkspaceDataSourceDto>>(4);
        builder.AddComponentParameter(5, "Text", (string)L["ReIndex"]);
        builder.AddComponentParameter(6, "Visible", HasReIndexPermission);
        builder.AddComponentParameter(7, "Clicked", EventCallback.Factory.Create(this, () => ReIndexDataSourceAsync(context.Item)));
        // Passed as a delegate, so the confirmation text is produced when the action is clicked,
        // not when the row renders.
        builder.AddComponentParameter(8, "ConfirmationMessage", new Func<string>(ReIndexConfirmationMessage));
        builder.CloseComponent();

        builder.OpenComponent<EntityAction<WorkspaceDataSourceDto>>(9);
        builder.AddComponentParameter(10, "Text", (string)L["Delete"]);
        builder.AddComponentParameter(11, "Visible", HasDeletePermission);
        builder.AddComponentParameter(12, "Clicked", EventCallback.Factory.Create(this, () => DeleteDataSourceAsync(context.Item)));
        builder.AddComponentParameter(13, "ConfirmationMessage", new Func<string>(DeleteConfirmationMessage));
        builder.CloseComponent();
    };

    async Task GetEmbedderProvidersAsync()
    {
        try
        {
            // A failure is handed to HandleErrorAsync and not rethrown, so the list keeps its
            // previous value (possibly null if never loaded).
            var result = await WorkspaceAppService.GetEmbedderProvidersAsync();
            EmbedderProvidersData = result.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    async Task GetProvidersAsync()
    {
        try
        {
            // An input with no properties set is sent, so the service's defaults decide which
            // providers come back.
            var result = await WorkspaceAppService.GetProvidersAsync(new WorkspaceGetProvidersInput());
            ProvidersData = result.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    async Task GetVectorStoreProvidersAsync()
    {
        try
        {
            var result = await WorkspaceAppService.GetVectorStoreProvidersAsync();
            VectorStoreProvidersData = result.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    async Task GetDataSourcesAsync()
    {
        try
        {
            // SkipCount assumes CurrentPage starts at 1: page 3 with PageSize 10 skips 20 and
            // takes 10. A CurrentPage of 0 would give a negative skip.
            var result = await WorkspaceDataSourceAppService.GetListByWorkspaceIdAsync(
                WorkspaceId,
                new WorkspaceDataSourceGetListInput
                {
                    Filter = FilterText,
                    SkipCount = (CurrentPage - 1) * PageSize,
                    MaxResultCount = PageSize
                }
            );

            DataSources = result.Items.ToList();
            // TotalCount is a long on the result; the cast to int is unchecked and wraps above
            // int.MaxValue.
            TotalCount = (int)result.TotalCount;
        }
        catch (Exception ex)
        {
            // On failure DataSources and TotalCount keep their old values, so the grid keeps
            // showing the previous page.
            await HandleErrorAsync(ex);
        }
    }
}
