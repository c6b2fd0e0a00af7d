/*
 * Runs a Blazor page that lists one workspace's data sources in a paged, sortable grid and lets
 * the user upload, download, re-index and delete them, and edit the workspace's settings in a
 * modal. On initialisation it loads permissions, then the workspace and its breadcrumbs, then the
 * grid data. Grid read, sort and search events update the paging and sorting state and call
 * GetDataSourcesAsync. Uploads are checked against WorkspaceDataSourceOptions and buffered before
 * they are sent. Downloads are base64-encoded and passed to a JavaScript helper that the first
 * render installs on window. The settings modal maps the loaded Workspace into an update input,
 * and the override toggle decides whether its provider fields can be edited or are reset to stored
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Microsoft.Extensions.Options;
using Blazorise;
using Blazorise.DataGrid;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.BlazoriseUI;
using Volo.AIManagement.Workspaces;
using Volo.AIManagement.WorkspaceDataSources;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.WorkspaceDataSources;

[Authorize("AIManagement.WorkspaceDataSources")]
public partial class WorkspaceDataSources : AIManagementComponentBase
{
    /// <summary>
    /// Supplies the allowed extensions, the maximum upload size and the display strings that
    /// UploadFileAsync shows when a check fails.
    /// </summary>
    [Inject]
    protected IOptions<WorkspaceDataSourceOptions> WorkspaceDataSourceOptions { get; set; } = default!;

    [Inject]
    protected IJSRuntime JsRuntime { get; set; } = default!;

    [Inject]
    protected NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    protected IWorkspaceAppService WorkspaceAppService { get; set; } = default!;

    [Inject]
    protected IWorkspaceDataSourceAppService WorkspaceDataSourceAppService { get; set; } = default!;

    /// <summary>
    /// Identifies the workspace behind the page; it is passed to the workspace fetch, the data
    /// source create call and the re-index-all call.
    /// </summary>
    [Parameter]
    public Guid WorkspaceId { get; set; }

    /// <summary>
    /// Stays null if the fetch in OnInitializedAsync fails. In that case GoToPlaygroundAsync,
    /// OpenSettingsAsync and SaveSettingsAsync do nothing.
    /// </summary>
    protected WorkspaceDetailDto? Workspace { get; set; }
    protected string? PageTitle { get; set; }
    protected List<BreadcrumbItem> BreadcrumbItems { get; set; } = new();
    protected List<WorkspaceDataSourceDto> DataSources { get; set; } = new();
    protected int TotalCount { get; set; }
    /// <summary>
    /// Starts at 1, is set from each grid read event, and goes back to 1 on every search.
    /// </summary>
    protected int CurrentPage { get; set; } = 1;
    protected int PageSize { get; set; } = 10;
    protected string? CurrentSorting { get; set; }
    /// <summary>
    /// Alias that reads and writes Filter, so both names hold the same value.
    /// </summary>
    protected string? FilterText { get => Filter; set => Filter = value; }

    protected DataGridEntityActionsColumn<WorkspaceDataSourceDto>? EntityActionsColumn { get; set; }

    protected Modal? UploadModal { get; set; }
    protected IBrowserFile? SelectedFile { get; set; }
    protected string? UploadDescription { get; set; }
    /// <summary>
    /// True only while an upload request is running; the finally block resets it on both success
    /// and failure.
    /// </summary>
    protected bool IsUploading { get; set; }
    /// <summary>
    /// Goes up by one on each form reset, so anything bound to it sees a new value every time the
    /// upload form is cleared.
    /// </summary>
    protected int UploadFileInputVersion { get; set; }

    protected Modal? SettingsModal { get; set; }
    protected Validations? SettingsValidationsRef { get; set; }

    /// <summary>
    /// Like FilterText, these properties are aliases over other members of the component, so each
    /// pair names a single value.
    /// </summary>
    protected WorkspaceUpdateInput EditingEntity { get => WorkspaceUpdateInput; set => WorkspaceUpdateInput = value; }
    /// <summary>
    /// Points at the same object as Workspace while the settings modal is open and is null after it
    /// closes. Turning the override off restores the locked fields from it.
    /// </summary>
    protected WorkspaceDetailDto? EditingEntityDto { get; set; }
    protected string? SettingsModalSelectedTab { get => SettingsModalTab; set => SettingsModalTab = value; }
    protected List<WorkspaceProviderDto> ProvidersData { get => ProviderList; set => ProviderList = value; }
    protected List<EmbedderProviderDto> EmbedderProvidersData { get => EmbedderProviderList; set => EmbedderProviderList = value; }
    protected List<VectorStoreProviderDto> VectorStoreProvidersData { get => VectorStoreProvidersList; set => VectorStoreProvidersList = value; }
    protected bool ShowSettingsApiKeyPassword { get; set; }
    protected bool ShowSettingsEmbedderApiKeyPassword { get; set; }

    /// <summary>
    /// Only a system workspace with the override off locks the provider fields. IsSystem true and
    /// override false gives true. IsSystem false, or a null dto, gives false whatever the override
    /// is.
    /// </summary>
    protected bool IsProviderFieldDisabled =>
        (EditingEntityDto?.IsSystem ?? false) && !EditingEntity.OverrideSystemConfiguration;

    protected bool HasCreatePermission { get; set; }
    protected bool HasDeletePermission { get; set; }
    protected bool HasDownloadPermission { get; set; }
    protected bool HasReIndexPermission { get; set; }
    protected bool HasUpdateWorkspacePermission { get; set; }
    protected bool HasPlaygroundPermission { get; set; }

    /// <summary>
    /// Belongs to this component instance, so each instance evaluates the helper script at most
    /// once.
    /// </summary>
    private bool _isDownloadHelperRegistered;

    /// <summary>
    /// Permissions load before the workspace is fetched. The data source list loads after the try
    /// block, so it is still requested when the workspace fetch fails.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LocalizationResource = typeof(Localization.AIManagementResource);
        ObjectMapperContext = typeof(AIManagementBlazorModule);
        await LoadPermissionsAsync();

        try
        {
            Workspace = await WorkspaceAppService.GetAsync(WorkspaceId);
            PageTitle = $"{L["DataSources"]} - {Workspace.Name}";

            // Setup breadcrumb for sub-page
            BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:AIManagement"]));
            BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:Workspaces"], "/ai-management/workspaces"));
            // Links to the workspace by name, the same route that GoToPlaygroundAsync navigates
            // to.
            BreadcrumbItems.Add(new BreadcrumbItem(Workspace.Name, $"/ai-management/workspaces/{Workspace.Name}"));
            BreadcrumbItems.Add(new BreadcrumbItem(L["DataSources"]));
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }

        await GetDataSourcesAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender && !_isDownloadHelperRegistered)
        {
            // JavaScript interop cannot run during prerendering, so the script runs after the
            // first render. The `||` keeps any helper already on window, so evaluating the script
            // again does not replace it.
            await JsRuntime.InvokeVoidAsync("eval", @"
                window.__abpDownloadBase64 = window.__abpDownloadBase64 || function(base64, fileName) {
                    var binary = atob(base64);
                    var array = new Uint8Array(binary.length);
                    for (var i = 0; i < binary.length; i++) array[i] = binary.charCodeAt(i);
                    var blob = new Blob([array]);
                    var url = URL.createObjectURL(blob);
                    var a = document.createElement('a');
                    a.href = url; a.download = fileName;
                    document.body.appendChild(a); a.click();
                    document.body.removeChild(a);
                    URL.revokeObjectURL(url);
                };
            ");
            _isDownloadHelperRegistered = true;
        }
    }

    /// <summary>
    /// The grid raises this event for paging. It copies the grid's page and page size into the
    /// component state and then fetches the data.
    /// </summary>
    protected async Task OnDataGridReadAsync(DataGridReadDataEventArgs<WorkspaceDataSourceDto> args)
    {
        CurrentPage = args.Page;
        PageSize = args.PageSize;
        await GetDataSourcesAsync();
    }

    /// <summary>The grid's sort, e.g. "FileName DESC", for the next read; unsorted lists newest first.</summary>
    protected Task OnDataGridSortsChanged(DataGridSortChangedEventArgs e)
    {
        // Ascending on FileName gives "FileName", descending gives "FileName DESC", and the
        // default direction clears the sort to null. This handler only records the value and
        // fetches nothing itself.
        CurrentSorting = e.SortDirection == SortDirection.Default
            ? null
            : e.SortField + (e.SortDirection == SortDirection.Descending ? " DESC" : "");
        return Task.CompletedTask;
    }

    protected async Task SearchDataSourcesAsync()
    {
        // A new filter can shrink the result, so the page goes back to the first page to avoid
        // landing past its end.
        CurrentPage = 1;
        await GetDataSourcesAsync();
    }

    protected async Task RefreshDataSourcesAsync()
    {
        await GetDataSourcesAsync();
    }

    protected Task NavigateBackAsync()
    {
        NavigationManager.NavigateTo("/ai-management/workspaces", false);
        return Task.CompletedTask;
    }

    protected Task GoToPlaygroundAsync()
    {
        if (Workspace != null)
        {
            NavigationManager.NavigateTo($"/ai-management/workspaces/{Workspace.Name}", false);
        }

        return Task.CompletedTask;
    }

    protected async Task OpenUploadModalAsync()
    {
        ResetUploadForm();
        // The form is cleared before the modal opens, so each open starts empty. If the modal
        // reference is not set yet, a completed task is awaited and nothing is shown.
        await InvokeAsync(() => UploadModal?.Show() ?? Task.CompletedTask);
    }

    protected async Task CloseUploadModalAsync()
    {
        ResetUploadForm();
        if (UploadModal != null)
        {
            await UploadModal.Hide();
        }
    }

    protected virtual void OnSelectedFileChanged(InputFileChangeEventArgs args)
    {
        SelectedFile = args.File;
    }

    protected virtual Task ClosingUploadModal(ModalClosingEventArgs eventArgs)
    {
        // Cancels only closes caused by a click outside the modal, so that alone cannot discard
        // the form. The close button and other reasons still close it.
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.FocusLostClosing;
        return Task.CompletedTask;
    }

    protected async Task UploadFileAsync()
    {
        if (SelectedFile == null)
        {
            await Notify.Warn(L["The {0} field is required.", L["File"]]);
            return;
        }

        // The extension is lower-cased before the lookup, so "Report.PDF" is checked as ".pdf". A
        // name with no extension gives an empty string.
        var extension = Path.GetExtension(SelectedFile.Name).ToLowerInvariant();
        if (!WorkspaceDataSourceOptions.Value.AllowedFileExtensions.Contains(extension))
        {
            await Notify.Error(L["AIManagement:InvalidFileType"].Value.Replace("{AllowedTypes}", WorkspaceDataSourceOptions.Value.GetAllowedExtensionsDisplay()));
            return;
        }

        // Checks the size the browser reports, before any bytes are read. A file exactly at
        // MaxFileSize passes.
        if (SelectedFile.Size > WorkspaceDataSourceOptions.Value.MaxFileSize)
        {
            await Notify.Error(L["AIManagement:FileSizeExceeded"].Value.Replace("{MaxSize}", WorkspaceDataSourceOptions.Value.GetMaxFileSizeDisplay()));
            return;
        }

        IsUploading = true;
        try
        {
            // The same limit is passed to OpenReadStream, so the read stops with an error rather
            // than going past MaxFileSize.
            await using var stream = SelectedFile.OpenReadStream(WorkspaceDataSourceOptions.Value.MaxFileSize);
            using var memStream = new MemoryStream();
            await stream.CopyToAsync(memStream);
            // The copy leaves the position at the end, so it is rewound to let the service read
            // the content from the first byte.
            memStream.Position = 0;

            var input = new WorkspaceDataSourceCreateInput
            {
                File = new RemoteStreamContent(
                    memStream,
                    SelectedFile.Name,
                    SelectedFile.ContentType,
                    SelectedFile.Size,
                    true),
                Description = UploadDescription
            };

            // The modal closes and the list refreshes only after a successful create. On failure
            // the error is handled and the modal keeps the selected file and description.
            await WorkspaceDataSourceAppService.CreateAsync(WorkspaceId, input);
            await Notify.Success(L["UploadedSuccessfully"]);
            await CloseUploadModalAsync();
            await GetDataSourcesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
        finally
        {
            IsUploading = false;
        }
    }

    protected virtual void ResetUploadForm()
    {
        SelectedFile = null;
        UploadDescription = null;
        // Clears the selection and description and bumps the version together, so state and input
        // are reset as one step.
        UploadFileInputVersion++;
    }

    protected async Task DownloadDataSourceAsync(WorkspaceDataSourceDto item)
    {
        try
        {
            // Fetches the file through the service and buffers the whole content in memory before
            // encoding it as base64.
            var fileContent = await WorkspaceDataSourceAppService.DownloadAsync(item.Id);

            using var ms = new MemoryStream();
            await using var downloadStream = fileContent.GetStream();
            await downloadStream.CopyToAsync(ms);
            var base64 = Convert.ToBase64String(ms.ToArray());

            // Calls the window helper that OnAfterRenderAsync defined, passing the stored file
            // name so the browser saves the file under it.
            await JsRuntime.InvokeVoidAsync("__abpDownloadBase64", base64, item.FileName);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected async Task ReIndexDataSourceAsync(WorkspaceDataSourceDto item)
    {
        try
        {
            await WorkspaceDataSourceAppService.ReIndexAsync(item.Id);
            // The shared message takes a count, and a single item always fills it with "1".
            await Notify.Success(L["ReIndexingStarted"].Value.Replace("{Count}", "1"));
            await GetDataSourcesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected async Task ReIndexAllAsync()
    {
        // If the user declines, nothing is sent and the list is left as it is.
        if (!await Message.Confirm(L["AreYouSureYouWantToReIndexAllDocuments"], L["ReIndex"]))
        {
            return;
        }

        try
        {
            await WorkspaceDataSourceAppService.ReIndexAllAsync(WorkspaceId);
            await Notify.Success(L["ReIndexingAllStarted"]);
            await GetDataSourcesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected async Task DeleteDataSourceAsync(WorkspaceDataSourceDto item)
    {
        try
        {
            // Deletes at once, with no confirmation step in this method, and then fetches the list
            // again.
            await WorkspaceDataSourceAppService.DeleteAsync(item.Id);
            await Notify.Success(L["DeletedSuccessfully"]);
            await GetDataSourcesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    // Settings Modal Methods
    protected async Task OpenSettingsAsync()
    {
        // Without a loaded workspace there is nothing to map, so the modal is not opened.
        if (Workspace == null)
        {
            return;
        }

        try
        {
            // Clears validation messages left from a previous open before the fields are refilled.
            if (SettingsValidationsRef != null)
            {
                await SettingsValidationsRef.ClearAll();
            }

            // Holds the loaded dto itself, which is the source that
            // OnOverrideSystemConfigurationChanged restores from.
            EditingEntityDto = Workspace;

            // Map to Update DTO
            EditingEntity = ObjectMapper.Map<WorkspaceDetailDto, WorkspaceUpdateInput>(EditingEntityDto);

            // Unbound Select elements provide the string.Empty value when not having
            // any options, hence the code below ensures setting the string.Empty value.
            EditingEntity.EmbedderProvider ??= string.Empty;
            EditingEntity.VectorStoreProvider ??= string.Empty;

            // Each open starts on the Basics tab with both API keys hidden.
            SettingsModalSelectedTab = "Basics";
            ShowSettingsApiKeyPassword = false;
            ShowSettingsEmbedderApiKeyPassword = false;

            // The three provider lists load in sequence before the modal is shown. If any call
            // fails, the error is handled and the modal stays closed.
            await LoadProvidersAsync();
            await LoadEmbedderProvidersAsync();
            await LoadVectorStoreProvidersAsync();

            await InvokeAsync(() => SettingsModal?.Show() ?? Task.CompletedTask);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected async Task CloseSettingsModalAsync()
    {
        // Replaces the input with a blank one and drops the dto. IsProviderFieldDisabled is then
        // false until the next open.
        EditingEntity = new WorkspaceUpdateInput();
        EditingEntityDto = null;
        if (SettingsModal != null)
        {
            await SettingsModal.Hide();
        }
    }

    protected virtual Task ClosingSettingsModal(ModalClosingEventArgs eventArgs)
    {
        // Applies the same rule as ClosingUploadModal: only a focus-lost close is cancelled.
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.FocusLostClosing;
        return Task.CompletedTask;
    }

    protected async Task SaveSettingsAsync()
    {
        try
        {
            // With no validations component attached, the form counts as valid.
            var isValid = true;
            if (SettingsValidationsRef != null)
            {
                isValid = await SettingsValidationsRef.ValidateAll();
            }

            if (isValid && Workspace != null)
            {
                await WorkspaceAppService.UpdateAsync(Workspace.Id, EditingEntity);
                // Fetches the workspace again after the update, so the next settings open and the
                // page title source reflect the saved values.
                Workspace = await WorkspaceAppService.GetAsync(WorkspaceId);
                await CloseSettingsModalAsync();
                await Notify.Success(L["SavedSuccessfully"]);
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected async Task OnOverrideSystemConfigurationChanged(bool value)
    {
        // Turning the override on keeps whatever the fields show. Turning it off resets the
        // locked fields to the values stored on the workspace dto, so edits made while it was on
        // are not saved.
        EditingEntity.OverrideSystemConfiguration = value;

        if (value)
        {
            return;
        }

        // The null-forgiving operator assumes the modal was opened through OpenSettingsAsync,
        // which sets EditingEntityDto.
        EditingEntity.Provider = EditingEntityDto!.Provider;
        EditingEntity.ModelName = EditingEntityDto.ModelName;
        EditingEntity.ApiKey = EditingEntityDto.ApiKey;
        EditingEntity.ApiBaseUrl = EditingEntityDto.ApiBaseUrl;

        EditingEntity.EmbedderProvider = EditingEntityDto.EmbedderProvider;
        EditingEntity.EmbedderModelName = EditingEntityDto.EmbedderModelName;
        EditingEntity.EmbedderApiBaseUrl = EditingEntityDto.EmbedderApiBaseUrl;
        EditingEntity.EmbedderApiKey = EditingEntityDto.EmbedderApiKey;
        EditingEntity.EmbedderApiVersion = EditingEntityDto.EmbedderApiVersion;

        EditingEntity.VectorStoreProvider = EditingEntityDto.VectorStoreProvider;

        // The provider lists are fetched again after the values are restored.
        await LoadProvidersAsync();
        await LoadEmbedderProvidersAsync();
        await LoadVectorStoreProvidersAsync();
    }

    private async Task LoadProvidersAsync()
    {
        // Sends an empty filter input and copies the returned items into a new list that replaces
        // the previous one.
        ProvidersData = (await WorkspaceAppService.GetProvidersAsync(new WorkspaceGetProvidersInput())).Items.ToList();
    }

    private async Task LoadEmbedderProvidersAsync()
    {
        EmbedderProvidersData = (await WorkspaceAppService.GetEmbedderProvidersAsync()).Items.ToList();
    }

    private async Task LoadVectorStoreProvidersAsync()
    {
        VectorStoreProvidersData = (await WorkspaceAppService.GetVectorStoreProvidersAsync()).Items.ToList();
    }

    protected void ToggleSettingsApiKeyPasswordVisibility()
    {
        ShowSettingsApiKeyPassword = !ShowSettingsApiKeyPassword;
    }

    protected async Task CopySettingsApiKeyToClipboardAsync()
    {
        // A null or empty key writes nothing to the clipboard and shows no notification. The
        // embedder key copy below follows the same rule.
        if (!string.IsNullOrEmpty(EditingEntity.ApiKey))
        {
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", EditingEntity.ApiKey);
            await Notify.Success(L["Copied"]);
        }
    }

    protected void ToggleSettingsEmbedderApiKeyPasswordVisibility()
    {
        ShowSettingsEmbedderApiKeyPassword = !ShowSettingsEmbedderApiKeyPassword;
    }

    protected async Task CopySettingsEmbedderApiKeyToClipboardAsync()
    {
        if (!string.IsNullOrEmpty(EditingEntity.EmbedderApiKey))
        {
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", EditingEntity.EmbedderApiKey);
            await Notify.Success(L["Copied"]);
        }
    }
}
