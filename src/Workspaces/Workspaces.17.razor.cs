using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Volo.Abp.Application.Dtos;
using Volo.Abp.BlazoriseUI;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize("AIManagement.Workspaces")]
[Route("/ai-management/workspaces")]
public partial class Workspaces : AbpCrudPageBase<
    IWorkspaceAppService,
    WorkspaceDetailDto,
    WorkspaceDto,
    Guid,
    WorkspaceGetListInput,
    WorkspaceCreateInput,
    WorkspaceUpdateInput>
{
    /// <summary>
    /// Sets the localization resource, mapper context and CRUD policy names before the base
    /// initialization runs, then reads the extra permission flags.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LocalizationResource = typeof(AIManagementResource);
        ObjectMapperContext = typeof(AIManagementBlazorModule);

        CreatePolicyName = "AIManagement.Workspaces.Create";
        UpdatePolicyName = "AIManagement.Workspaces.Update";
        DeletePolicyName = "AIManagement.Workspaces.Delete";

        // These flags are read once per page initialization, so a later change in grants shows
        // only after the page is loaded again.
        HasPlaygroundPermission = await AuthorizationService.IsGrantedAsync("AIManagement.Workspaces.Playground");
        HasManagePermissionsPermission = await AuthorizationService.IsGrantedAsync("AIManagement.Workspaces.ManagePermissions");
        HasDataSourcesPermission = await AuthorizationService.IsGrantedAsync("AIManagement.WorkspaceDataSources");
        OnDataGridReadAsync();
        await base.OnInitializedAsync();
    }

    private async Task GetProvidersAsync(string filter = "")
    {
        try
        {
            var result = await AppService.GetProvidersAsync(
                new WorkspaceGetProvidersInput
                {
                    Filter = filter
                });

            // The list is replaced only when the call succeeds. On failure the error goes to the
            // standard handler and the previous list stays.
            ProvidersData = result.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task GetEmbedderProvidersAsync()
    {
        try
        {
            var result = await AppService.GetEmbedderProvidersAsync();

            EmbedderProvidersData = result.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task GetVectorStoreProvidersAsync()
    {
        try
        {
            var result = await AppService.GetVectorStoreProvidersAsync();

            VectorStoreProvidersData = result.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task GetMcpServerConnectionsAsync()
    {
        try
        {
            // On failure the previous connection list for the workspace is kept and the error goes
            // to the standard handler.
            WorkspaceMcpServers = await AppService.GetMcpServerConnectionsAsync(
                McpServerConnectionWorkspaceId);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task EditingOverrideSystemConfigurationCheckedChangedHandler(bool value)
    {
        EditingEntity.OverrideSystemConfiguration = value;
        // InvokeAsync queues the re-render on the renderer's dispatcher, so the toggle may be
        // raised from any context.
        await InvokeAsync(StateHasChanged);
    }

}
