using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.AIManagement.Client.Blazor.Providers;
using Volo.AIManagement.DevelopmentSessions;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.Security.Encryption;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize(AIManagementPermissions.Workspaces.Default)]
[Route("/ai-management/workspaces")]
public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    protected string CreateModalSelectedTab { get; set; }

    protected string ApplicationName { get; set; }

    /// <summary>
    /// The grid links a workspace name to its playground only when this is true and the workspace
    /// is either not a system one or belongs to ApplicationName.
    /// </summary>
    protected bool HasPlaygroundPermission { get; set; }

    protected Guid SelectedMcpServerId { get; set; } = Guid.Empty;

    private readonly PageToolbar Toolbar = new PageToolbar();

    private WorkspaceDuplicateInput DuplicateWorkspaceInput = new WorkspaceDuplicateInput();
    private string DuplicateWorkspaceModalSelectedTab = "Basics";
    private string DuplicateWorkspaceModalProviderSelectedTab = "Basics";
    private List<WorkspaceProviderDto> _workspaceProviders = [];
    private List<EmbedderProviderDto> _embedderProviders = [];
    private List<VectorStoreProviderDto> _vectorStoreProviders = [];
    private List<WorkspaceMcpServerDto> _workspaceMcpServers = [];
    private List<McpServerDto> _availableMcpServers = [];

    protected override Task OnInitializedAsync()
    {
        return base.OnInitializedAsync();
    }

    protected override async Task OpenEditModalAsync(WorkspaceDto entity)
    {
        // Loads the template for the workspace's current provider first, so the model list and API
        // key/URL fields match that provider when the modal opens.
        var providerInformationDto = await AppService.GetProviderTemplateAsync(entity.Provider);
        _workspaceProviders = providerInformationDto.Providers;

        _embedderProviders = await GetEmbedderProvidersAsync();

        _vectorStoreProviders = await GetVectorStoreProvidersAsync();

        // Called last so every option list is filled before the edit modal renders.
        await base.OpenEditModalAsync(entity);
    }

    /// <summary>
    /// Fills every lookup before mapping the row and showing the modal, so the form never renders
    /// against empty option lists.
    /// </summary>
    protected virtual async Task OpenDuplicateModalAsync(WorkspaceDto entity)
    {
        ChangeProviderTypeTab(DuplicateWorkspaceModalProviderSelectedTab);
        
        var providerInformationDto = await AppService.GetProviderTemplateAsync();
        _workspaceProviders = providerInformationDto.Providers;

        // Fetches all servers in one page because the linked-server grid resolves names with First
        // by Id, which throws if a linked server is not in this list.
        _availableMcpServers = (await AppService.GetMcpServersAsync(new GetWorkspaceMcpServerLookupInput
        {
            PageSize = int.MaxValue
        })).Items.ToList();

        _embedderProviders = await GetEmbedderProvidersAsync();

        _vectorStoreProviders = await GetVectorStoreProvidersAsync();

        DuplicateWorkspaceInput = ObjectMapper.Map<WorkspaceDto, WorkspaceDuplicateInput>(entity);

        await DuplicateWorkspaceModal.Show();
    }
    
    /// <summary>
    /// Replacing SelectedWorkspaceProvider changes which model, API key and API URL fields show, so
    /// stale validation messages are cleared with it.
    /// </summary>
    protected async Task ProviderValueChanged(string value)
    {
        SelectedWorkspaceProvider = await AppService.GetProviderTemplateAsync(value);
        ValidationsRef.ClearAll();
    }

    private async Task<List<EmbedderProviderDto>> GetEmbedderProvidersAsync()
    {
        return await ApplicationApiRequestProvider.List<EmbedderProviderDto>(new ApplicationApiRequestConfiguration
        {
            Url = "/api/ai-management/vector-store/providers",
            FailMessage = base.L[AIManagementGlobalizationKeys.UnableToLoadEmbedderProviders],
            SuppressError = true
        });
    }

    private async Task<List<VectorStoreProviderDto>> GetVectorStoreProvidersAsync()
    {
        return await ApplicationApiRequestProvider.List<VectorStoreProviderDto>(new ApplicationApiRequestConfiguration
        {
            Url = "/api/ai-management/vector-store/providers",
            FailMessage = base.L[AIManagementGlobalizationKeys.UnableToLoadEmbedderProviders],
            SuppressError = true
        });
    }

    /// <summary>
    /// Toggles a server on the new workspace: if absent, adds a link with one empty AES-encrypted
    /// secret slot per secret key of the server; if present, removes every link to it.
    /// </summary>
    private void PrepareMcpServerLookup(McpServerDto item)
    {
        if (!EditingMcpServers.Contains(item.Id))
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

            NewEntity.McpServers.Add(workspaceMcpServerCreateInput);
        }
        else
        {
            NewEntity.McpServers.RemoveAll(x => x.McpServerId == item.Id);
        }
    }
    
    /// <summary>
    /// Resets the provider tab when the duplicate modal closes, so the next opening starts from the
    /// stored tab name.
    /// </summary>
    protected virtual Task OnDuplicateWorkspaceModalClosed(ModalClosingEventArgs eventArgs)
    {
        ChangeProviderTypeTab(DuplicateWorkspaceModalSelectedTab);

        return Task.CompletedTask;
    }    
    
    /// <summary>
    /// Same toggle as for a new workspace, but membership is checked on DuplicateWorkspaceInput
    /// itself, so repeated calls alternate between adding and removing and never leave two links to
    /// one server.
    /// </summary>
    private void PrepareMcpServerLookupForDuplicate(McpServerDto item)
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

    public void ChangeProviderTypeTab(string tabName)
    {
        DuplicateWorkspaceModalProviderSelectedTab = tabName;
    }
}
