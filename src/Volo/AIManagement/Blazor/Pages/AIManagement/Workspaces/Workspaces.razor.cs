/*
 * Drives the admin page that lists, creates, edits and deletes AI workspaces through a shared CRUD
 * page base bound to the workspace app service. Initialization sets the localization and
 * permission policies, runs the base setup, and then reads the extra playground,
 * permission-management and data-source grants. A workspace name in the query string is resolved
 * during initialization and opened in the Edit dialog after the first render. Opening Create or
 * Edit resets the form and tab state, reloads the provider dropdown lists, and asks the browser to
 * focus the Name input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Volo.Abp.Application.Dtos;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.PermissionManagement.Blazor.Components;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;
using IApplicationInfoAccessor = Volo.Abp.IApplicationInfoAccessor;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize(AIManagementPermissions.Workspaces.Default)]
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
    [Inject]
    protected IJSRuntime JsRuntime { get; set; } = default!;

    /// <summary>
    /// Filled from the query string (?openEditModal=...). It is read once during initialization to
    /// pick a workspace to edit.
    /// </summary>
    [SupplyParameterFromQuery]
    public string? OpenEditModal { get; set; }

    /// <summary>
    /// Set by TryHandleEditModalByQueryAsync and consumed by OnAfterRenderAsync on the first
    /// render. It stays null when no name matches, and then no dialog opens.
    /// </summary>
    private WorkspaceDto? _workspaceToEditByQuery;

    protected PageToolbar Toolbar { get; } = new();
    protected Modal DuplicateModal { get; set; } = default!;
    protected ResourcePermissionManagementModal PermissionManagementModal { get; set; } = default!;
    protected Validations? DuplicateValidationsRef;

    protected WorkspaceDuplicateInput DuplicatingEntity { get; set; } = default!;
    protected WorkspaceDetailDto EditingEntityDto { get; set; } = default!;
    protected Guid DuplicatingEntityId { get; set; }
    
    /// <summary>
    /// Both tab fields are reset to "Basics" each time their dialog opens, so a reopened dialog
    /// does not land on the last tab used.
    /// </summary>
    protected string? CreateModalSelectedTab { get; set; }
    protected string? EditModalSelectedTab { get; set; }

    // Workspace Provider data for dropdowns
    protected List<WorkspaceProviderDto> ProvidersData { get; set; } = new();
    
    // Embedder Provider data for dropdowns
    protected List<EmbedderProviderDto> EmbedderProvidersData { get; set; } = new();
    
    // Vector Store Provider data for dropdowns
    protected List<VectorStoreProviderDto> VectorStoreProvidersData { get; set; } = new();
    
    // Password visibility toggles
    protected bool ShowCreateApiKeyPassword { get; set; }
    protected bool ShowEditApiKeyPassword { get; set; }
    
    // Embedder Password visibility toggles
    protected bool ShowCreateEmbedderApiKeyPassword { get; set; }
    protected bool ShowEditEmbedderApiKeyPassword { get; set; }
    
    protected string ApplicationName { get; set; } = string.Empty;
    
    // Permissions
    protected bool HasPlaygroundPermission { get; set; }
    protected bool HasManagePermissionsPermission { get; set; }
    protected bool HasDataSourcesPermission { get; set; }

    /// <summary>
    /// Determines if the Provider field should be disabled.
    /// Provider field should be locked when editing a system workspace 
    /// that does NOT have OverrideSystemConfiguration enabled.
    /// </summary>
    protected bool IsProviderFieldDisabled => 
        EditingEntityDto?.IsSystem == true && !EditingEntity.OverrideSystemConfiguration;

    // MCP Servers
    protected Modal McpServerConnectionModal { get; set; } = default!;
    protected Modal SelectMcpServerModal { get; set; } = default!;
    protected List<WorkspaceMcpServerDto> WorkspaceMcpServers { get; set; } = new();
    protected List<McpServerDto> AvailableMcpServers { get; set; } = new();
    protected Guid SelectedMcpServerId { get; set; }
    protected bool IsConnectingMcpServer { get; set; }
    protected Guid McpServerConnectionWorkspaceId { get; set; }
    protected string McpServerConnectionWorkspaceName { get; set; } = string.Empty;

    private IMcpServerAppService _mcpServerAppService = default!;
    private NavigationManager _navigationManager = default!;
    private IApplicationInfoAccessor _applicationInfoAccessor = default!;
    private AbpBlazorMessageLocalizerHelper<AIManagementResource> _localizerHelper = default!;

    /// <summary>
    /// Sets resource, mapper context and policy names before calling the base, because the base
    /// uses them while it initializes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LocalizationResource = typeof(AIManagementResource);
        ObjectMapperContext = typeof(AIManagementBlazorModule);

        CreatePolicyName = AIManagementPermissions.Workspaces.Create;
        UpdatePolicyName = AIManagementPermissions.Workspaces.Update;
        DeletePolicyName = AIManagementPermissions.Workspaces.Delete;
        await base.OnInitializedAsync();

        // Check permissions
        HasPlaygroundPermission = await AuthorizationService.IsGrantedAsync(AIManagementPermissions.Workspaces.Playground);
        HasManagePermissionsPermission = await AuthorizationService.IsGrantedAsync(AIManagementPermissions.Workspaces.ManagePermissions);
        HasDataSourcesPermission = await AuthorizationService.IsGrantedAsync(AIManagementPermissions.WorkspaceDataSources.Default);

        InitializeApplicationName();
        // Runs after the base call, because HasUpdatePermission is only known once the base has
        // initialized.
        await TryHandleEditModalByQueryAsync();
    }

    /// <summary>Finds the workspace that the query names (?openEditModal=name); its Edit dialog opens after the first render.</summary>
    private async Task TryHandleEditModalByQueryAsync()
    {
        // The lookup is skipped entirely for users who could not save an edit anyway.
        if (string.IsNullOrWhiteSpace(OpenEditModal) || !HasUpdatePermission)
        {
            return;
        }

        // The server filter may return partial matches, so the next line keeps only an exact,
        // case-insensitive name match. For example, "sales" against "Sales Bot" and "SALES"
        // selects "SALES". If several match exactly, the first in the returned order wins.
        var result = await AppService.GetListAsync(new WorkspaceGetListInput { Filter = OpenEditModal, MaxResultCount = int.MaxValue });
        _workspaceToEditByQuery = result.Items.FirstOrDefault(x => x.Name.Equals(OpenEditModal, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Opening the dialog is deferred to here because the modal component reference is only
    /// available after rendering.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // The Edit dialog exists once the page has rendered.
        if (firstRender && _workspaceToEditByQuery != null)
        {
            await OpenEditModalAsync(_workspaceToEditByQuery);
        }
    }

    private void InitializeApplicationName()
    {
        // A null application name becomes an empty string, so the markup never binds to null.
        ApplicationName = ApplicationInfoAccessor.ApplicationName ?? string.Empty;
    }

    protected override ValueTask SetBreadcrumbItemsAsync()
    {
        // Entries are added before the base call, so these two items come first in the trail.
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:AIManagement"]));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:Workspaces"]));
        return base.SetBreadcrumbItemsAsync();
    }

    /// <summary>
    /// Errors at any step are passed to HandleErrorAsync, and in that case the dialog is not shown.
    /// </summary>
    protected override async Task OpenCreateModalAsync()
    {
        try
        {
            // The validation reference is null until the dialog has rendered once, so the first
            // open skips clearing.
            if (CreateValidationsRef != null)
            {
                await CreateValidationsRef.ClearAll();
            }

            // The provider fields start as empty strings rather than null, which matches the
            // normalization done on the Edit path.
            NewEntity = new WorkspaceCreateInput
            {
                IsActive = true,
                EmbedderProvider = string.Empty,
                VectorStoreProvider = string.Empty
            };
            
            // Reset tab selection and visibility toggles
            CreateModalSelectedTab = "Basics";
            ShowCreateApiKeyPassword = false;
            ShowCreateEmbedderApiKeyPassword = false;
            
            // Load providers data for dropdown (empty filter returns all providers)
            await GetProvidersAsync(string.Empty);
            
            // Load embedder providers data for dropdown
            await GetEmbedderProvidersAsync();
            
            // Load vector store providers data for dropdown
            await GetVectorStoreProvidersAsync();

            await LoadAvailableMcpServersAsync();
            
            // Focus on Name field after modal opens
            await InvokeAsync(async () => 
            {
                await Task.Delay(100); // Small delay to ensure modal is rendered
                await JsRuntime.InvokeVoidAsync("eval", 
                    @"setTimeout(() => { 
                        const modal = document.querySelector('#CreateWorkspaceModal'); 
                        if (modal) {
                            const nameInput = modal.querySelector('input#Name'); 
                            if (nameInput) {
                                nameInput.focus();
                            }
                        }
                    }, 50);");
            });
            await ShowCreateModalAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Reloads the workspace detail from the server instead of trusting the list row. Any failure
    /// is routed to HandleErrorAsync, and the dialog then stays closed.
    /// </summary>
    protected override async Task OpenEditModalAsync(WorkspaceDto entity)
    {
        try
        {
            if (EditValidationsRef != null)
            {
                await EditValidationsRef.ClearAll();
            }

            EditingEntityId = entity.Id;
            
            // Get the detailed workspace data
            EditingEntityDto = await AppService.GetAsync(EditingEntityId);
            
            // Map the detail DTO to the update input for editing
            EditingEntity = ObjectMapper.Map<WorkspaceDetailDto, WorkspaceUpdateInput>(EditingEntityDto);
            // Null provider values from the mapping are turned into empty strings, matching the
            // initial values on the Create path.
            EditingEntity.EmbedderProvider ??= string.Empty;
            EditingEntity.VectorStoreProvider ??= string.Empty;
            
            // Reset tab selection and visibility toggles
            EditModalSelectedTab = "Basics";
            ShowEditApiKeyPassword = false;
            ShowEditEmbedderApiKeyPassword = false;
            
            // Load providers data for dropdown (empty filter returns all providers)
            await GetProvidersAsync(string.Empty);
            
            // Load embedder providers data for dropdown
            await GetEmbedderProvidersAsync();
            
            // Load vector store providers data for dropdown
            await GetVectorStoreProvidersAsync();
            
            // Focus on Name field after modal opens
            await InvokeAsync(async () => 
            {
                await Task.Delay(100); // Small delay to ensure modal is rendered
                // This interpolated verbatim string has no placeholders. The doubled braces just
                // produce literal JavaScript braces, so the script matches the Create one apart
                // from the modal selector.
                await JsRuntime.InvokeVoidAsync("eval", 
                    $@"setTimeout(() => {{ 
                        const modal = document.querySelector('#EditWorkspaceModal'); 
                        if (modal) {{
                            const nameInput = modal.querySelector('input#Name'); 
                            if (nameInput) {{
                                nameInput.focus();
                            }}
                        }}
                    }}, 50);");
            });
            await ShowEditModalAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// The same localized message is returned for every workspace, and the entity argument is
    /// ignored.
    /// </summary>
    protected override string GetDeleteConfirmationMessage(WorkspaceDto entity)
    {
        return L["AreYouSureYouWantToDeleteThisWorkspace"];
    }

    /// <summary>
    /// Replaces ProvidersData with the server result. If the call fails, the error is handled here
    /// and the previous list stays in place, so the caller continues.
    /// </summary>
    protected virtual async Task GetProvidersAsync(string? filter = null)
    {
        try
        {
            var result = await AppService.GetProvidersAsync(new WorkspaceGetProvidersInput { Filter = filter });
            ProvidersData = result.Items.ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
    
    protected virtual async Task CloseDuplicateModalAsync()
    {
        await DuplicateModal.Hide();
    }

    /// <summary>
    /// Only Escape is blocked. For example, pressing Escape sets Cancel to true and the dialog
    /// stays open, while closing through the close method or another reason leaves Cancel false and
    /// lets it close.
    /// </summary>
    protected virtual Task ClosingDuplicateModal(ModalClosingEventArgs eventArgs)
    {
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.EscapeClosing;
        return Task.CompletedTask;
    }
}
