/*
 * Builds the row action menu for the workspace data source grid and loads the grid's data and
 * provider lookup lists from the application services. Each of the three row actions appears only
 * when its permission flag is true, and its click handler gets the row's item. Every loader
 * catches any exception and passes it to HandleErrorAsync. A failed call therefore leaves the
 * earlier list and count values as they were, and nothing is thrown to the caller.
 */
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
    /// The sequence numbers 0 to 13 are constant literals, which Blazor's render-tree diff relies
    /// on to match frames between renders. A new action or parameter needs its own unused number.
    /// </summary>
    RenderFragment EntityActionsTemplate(BaseTemplateContext<WorkspaceDataSourceDto> context) => builder =>
    {
        builder.OpenComponent<EntityAction<WorkspaceDataSourceDto>>(0);
        builder.AddComponentParameter(1, "Text", (string)L["Download"]);
        builder.AddComponentParameter(2, "Visible", HasDownloadPermission);
        // The lambda captures context.Item, so the handler acts on the row whose menu was clicked,
        // not on a shared selection.
        builder.AddComponentParameter(3, "Clicked", EventCallback.Factory.Create(this, () => DownloadDataSourceAsync(context.Item)));
        builder.CloseComponent();

        builder.OpenComponent<EntityAction<WorkspaceDataSourceDto>>(4);
        builder.AddComponentParameter(5, "Text", (string)L["ReIndex"]);
        builder.AddComponentParameter(6, "Visible", HasReIndexPermission);
        builder.AddComponentParameter(7, "Clicked", EventCallback.Factory.Create(this, () => ReIndexDataSourceAsync(context.Item)));
        // The confirmation text goes in as a delegate, not a string, so the EntityAction component
        // decides when to produce it.
        builder.AddComponentParameter(8, "ConfirmationMessage", new Func<string>(ReIndexConfirmationMessage));
        builder.CloseComponent();

        builder.OpenComponent<EntityAction<WorkspaceDataSourceDto>>(9);
        builder.AddComponentParameter(10, "Text", (string)L["Delete"]);
        builder.AddComponentParameter(11, "Visible", HasDeletePermission);
        builder.AddComponentParameter(12, "Clicked", EventCallback.Factory.Create(this, () => DeleteDataSourceAsync(context.Item)));
        builder.AddComponentParameter(13, "ConfirmationMessage", new Func<string>(DeleteConfirmationMessage));
        builder.CloseComponent();
    };

    string ReIndexConfirmationMessage() => L["AreYouSureYouWantToReIndexThisDocument"];

    string DeleteConfirmationMessage() => L["AreYouSureYouWantToDeleteThisDataSource"];

    async Task GetEmbedderProvidersAsync()
    {
        try
        {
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
            // The input is a fresh WorkspaceGetProvidersInput with its default values.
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
            // Only rows of the current WorkspaceId are requested, with the filter, sorting and
            // paging the page currently holds.
            var result = await WorkspaceDataSourceAppService.GetListByWorkspaceIdAsync(
                WorkspaceId,
                new WorkspaceDataSourceGetListInput
                {
                    Filter = FilterText,
                    Sorting = CurrentSorting,
                    SkipCount = (CurrentPage - 1) * PageSize,
                    MaxResultCount = PageSize
                }
            );

            DataSources = result.Items.ToList();
            // TotalCount is the number of matches over all pages, not just the Items returned. The
            // grid's pager uses it, and the cast narrows it to int.
            TotalCount = (int)result.TotalCount;
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
