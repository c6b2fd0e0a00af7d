/*
 * Drives the create and duplicate modals of the workspace CRUD page by loading provider templates
 * and lookups, and by letting the user attach MCP servers to the input being edited. Opening the
 * duplicate modal first loads the provider template, every MCP server, and the embedder and vector
 * store lists, then maps the chosen row into DuplicateWorkspaceInput, and only then shows the
 * modal. _availableMcpServers and NewMcpServerName are shared by the create and duplicate paths.
 * Picking a server by name toggles it in or out of NewEntity.McpServers or
 * DuplicateWorkspaceInput.McpServers. Each attached server carries one empty secret entry per
 * secret key.
 */
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Blazor.Components;
using Volo.Abp.Security.Encryption;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize(AIManagementPermissions.Workspaces.Default)]
public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    /// <summary>
    /// Replaced by a fresh mapping each time the duplicate modal opens, so edits from an earlier
    /// duplicate are not kept.
    /// </summary>
    private WorkspaceDuplicateInput DuplicateWorkspaceInput = new WorkspaceDuplicateInput();
    private string DuplicateWorkspaceModalSelectedTab = "Basics";
    private string DuplicateWorkspaceModalProviderSelectedTab = "Basics";
    private List<WorkspaceProviderDto> _workspaceProviders = [];
    private List<EmbedderProviderDto> _embedderProviders = [];
    private List<VectorStoreProviderDto> _vectorStoreProviders = [];
    private List<WorkspaceMcpServerDto> _workspaceMcpServers = [];
    private List<McpServerDto> _availableMcpServers = [];

    // The template of the provider chosen in the create or duplicate modal.
    protected ProviderInformationDto? SelectedWorkspaceProvider { get; set; }
    /// <summary>
    /// True only while RefreshModels awaits the template.
    /// </summary>
    protected bool UpdatingModelList { get; set; }

    // State of the in-place MCP server dialogs of the create and duplicate modals.
    protected McpServerDialogState McpServerModal { get; } = new();
    protected McpServerDialogState DuplicateMcpServerModal { get; } = new();
    protected Guid? EditingMcpServerId { get; set; }
    private McpServerDialog _mcpServerModalForm = default!;
    private McpServerDialog _mcpServerModalFormForDuplicate = default!;

    // The name picked in the MCP server autocomplete.
    protected string? NewMcpServerName { get; set; }
    protected DataGridEntityActionsColumn<WorkspaceMcpServerCreateInput> McpServerActionsColumn { get; set; } = default!;
    protected DataGridEntityActionsColumn<WorkspaceMcpServerCreateInput> DuplicateMcpServerActionsColumn { get; set; } = default!;

    /// <summary>
    /// Recomputed on every read: with A, B and C available and B attached to NewEntity, this yields
    /// A and C.
    /// </summary>
    protected List<McpServerDto> NotExistsMcpServers =>
        _availableMcpServers.Where(x => !NewEntity.McpServers.Exists(s => s.McpServerId == x.Id)).ToList();

    protected List<McpServerDto> NotExistsMcpServersForDuplicate =>
        _availableMcpServers.Where(x => !DuplicateWorkspaceInput.McpServers.Exists(s => s.McpServerId == x.Id)).ToList();

    protected virtual async Task OpenDuplicateModalAsync(WorkspaceDto entity)
    {
        // Set before any await, so the target id is recorded even if a later call throws.
        DuplicatingEntityId = entity.Id;
        // Resets the selected tab to the value of DuplicateWorkspaceModalProviderSelectedTab,
        // which starts as "Basics".
        ChangeProviderTypeTab(DuplicateWorkspaceModalProviderSelectedTab);
        
        var providerInformationDto = await AppService.GetProviderTemplateAsync();
        _workspaceProviders = providerInformationDto.Providers;

        // int.MaxValue as page size fetches every server in one page.
        _availableMcpServers = (await AppService.GetMcpServersAsync(new GetWorkspaceMcpServerLookupInput
        {
            PageSize = int.MaxValue
        })).Items.ToList();

        await GetEmbedderProvidersAsync();

        await GetVectorStoreProvidersAsync();

        // Mapped after the lookups load and before Show, so the modal opens with its lists and
        // values in place.
        DuplicateWorkspaceInput = ObjectMapper.Map<WorkspaceDto, WorkspaceDuplicateInput>(entity);

        await DuplicateModal.Show();
    }
    
    /// <summary>
    /// The template lands in SelectedWorkspaceProvider. Both modals read that template, so the
    /// messages of both validators are cleared.
    /// </summary>
    protected async Task ProviderValueChanged(string value)
    {
        SelectedWorkspaceProvider = await AppService.GetProviderTemplateAsync(value);
        // The null-coalescing fallback awaits a completed task when a validator reference is not
        // yet set.
        await (CreateValidationsRef?.ClearAll() ?? Task.CompletedTask);
        await (DuplicateValidationsRef?.ClearAll() ?? Task.CompletedTask);
    }

    protected async Task RefreshModels()
    {
        // The finally block resets this flag even if the template call throws.
        UpdatingModelList = true;
        try
        {
            // Reads NewEntity.Provider, so this refresh follows the create modal's choice only.
            SelectedWorkspaceProvider = await AppService.GetProviderTemplateAsync(NewEntity.Provider);
        }
        finally
        {
            UpdatingModelList = false;
        }
    }

    /// <summary>
    /// Each of these handlers has one overload per input type, so the create and duplicate forms
    /// can both bind to the same name.
    /// </summary>
    protected Task TextEmbeddingProviderChanged(string value, WorkspaceCreateInput input)
    {
        input.EmbedderProvider = value;
        return Task.CompletedTask;
    }

    protected Task TextEmbeddingProviderChanged(string value, WorkspaceDuplicateInput input)
    {
        input.EmbedderProvider = value;
        return Task.CompletedTask;
    }

    protected Task VectorStoreProviderChanged(string value, WorkspaceCreateInput input)
    {
        input.VectorStoreProvider = value;
        return Task.CompletedTask;
    }

    protected Task VectorStoreProviderChanged(string value, WorkspaceDuplicateInput input)
    {
        input.VectorStoreProvider = value;
        return Task.CompletedTask;
    }

    // Reloads the servers offered by the autocompletes, e.g. after one was created in place.
    protected async Task LoadAvailableMcpServersAsync()
    {
        _availableMcpServers = (await AppService.GetMcpServersAsync(new GetWorkspaceMcpServerLookupInput
        {
            PageSize = int.MaxValue
        })).Items.ToList();
    }

    protected void AddMcpServer()
    {
        // Looks up the server by exact name and takes the first match when two share a name. With
        // no match nothing changes, but the typed name is still cleared.
        var item = _availableMcpServers.FirstOrDefault(x => x.Name == NewMcpServerName);
        if (item != null)
        {
            ToggleMcpServer(item);
        }
        NewMcpServerName = null;
    }

    protected void AddMcpServerForDuplicate()
    {
        var item = _availableMcpServers.FirstOrDefault(x => x.Name == NewMcpServerName);
        if (item != null)
        {
            ToggleMcpServerForDuplicate(item);
        }
        NewMcpServerName = null;
    }

    /// <summary>
    /// Removes the first entry equal to the given item in the list passed in.
    /// </summary>
    protected void RemoveItem(List<WorkspaceMcpServerCreateInput> items, WorkspaceMcpServerCreateInput item)
    {
        items.Remove(item);
    }

    private void ToggleMcpServer(McpServerDto item)
    {
        // Toggle: a server that is already attached is removed instead of added again.
        if (!NewEntity.McpServers.Exists(x => x.McpServerId == item.Id))
        {
            WorkspaceMcpServerCreateInput workspaceMcpServerCreateInput = new()
            {
                McpServerId = item.Id
            };

            // Adds one entry per secret key of the server, with no value set and marked for the
            // AES provider.
            foreach (var secretProperty in item.SecretValues)
            {
                workspaceMcpServerCreateInput.SecretValues.Add(new AIManagementSecretValueDto(secretProperty.Key)
                {
                    EncryptionProvider = AESEncryptionProvider.ProviderName
                });
            }

            NewEntity.McpServers.Add(workspaceMcpServerCreateInput);
        }
        else
        {
            // RemoveAll drops every entry with this server id, not just the first.
            NewEntity.McpServers.RemoveAll(x => x.McpServerId == item.Id);
        }
    }
    
    /// <summary>
    /// Runs when the duplicate modal closes and passes the current tab name back to
    /// ChangeProviderTypeTab.
    /// </summary>
    protected virtual Task OnDuplicateWorkspaceModalClosed(ModalClosingEventArgs eventArgs)
    {
        ChangeProviderTypeTab(DuplicateWorkspaceModalSelectedTab);

        return Task.CompletedTask;
    }    
    
    /// <summary>
    /// Applies the same toggle rules as ToggleMcpServer, but to DuplicateWorkspaceInput.McpServers.
    /// </summary>
    private void ToggleMcpServerForDuplicate(McpServerDto item)
    {
        if (!DuplicateWorkspaceInput.McpServers.Exists(x => x.McpServerId == item.Id))
        {
            WorkspaceMcpServerCreateInput workspaceMcpServerCreateInput = new()
            {
                McpServerId = item.Id
            };

            foreach (var secretProperty in item.SecretValues)
            {
                workspaceMcpServerCreateInput.SecretValues.Add(new AIManagementSecretValueDto(secretProperty.Key)
                {
                    EncryptionProvider = AESEncryptionProvider.ProviderName
                });
            }

            DuplicateWorkspaceInput.McpServers.Add(workspaceMcpServerCreateInput);
        }
        else
        {
            DuplicateWorkspaceInput.McpServers.RemoveAll(x => x.McpServerId == item.Id);
        }
    }

    /// <summary>
    /// Sets DuplicateWorkspaceModalSelectedTab to the given name.
    /// </summary>
    public void ChangeProviderTypeTab(string tabName)
    {
        DuplicateWorkspaceModalSelectedTab = tabName;
    }
}
