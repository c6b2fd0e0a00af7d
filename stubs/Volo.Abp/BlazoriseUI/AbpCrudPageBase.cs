// Stand-in for the framework's CRUD page base: lists the entities of its app service page by page
// through the DataGrid's ReadData (sorted as the grid asks), creates and edits them in modals whose
// validations must pass, deletes them, and sets the permission flags from its policy names.
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.AspNetCore.Components;
using Volo.Abp.BlazoriseUI.Components;

namespace Volo.Abp.BlazoriseUI;

public abstract class AbpCrudPageBase<TAppService, TGetOutputDto, TGetListOutputDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
    : AbpComponentBase
    where TAppService : ICrudAppService<TGetOutputDto, TGetListOutputDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
    where TGetListOutputDto : IEntityDto<TKey>
    where TGetListInput : new()
    where TCreateInput : class, new()
    where TUpdateInput : class, new()
{
    [Inject] protected TAppService AppService { get; set; } = default!;

    protected TGetListInput GetListInput { get; set; } = new();

    protected IReadOnlyList<TGetListOutputDto> Entities { get; set; } = [];

    protected int TotalCount { get; set; }

    protected int CurrentPage { get; set; } = 1;

    protected string? CurrentSorting { get; set; }

    protected int PageSize { get; set; } = 10;

    protected TCreateInput NewEntity { get; set; } = new();

    protected TKey EditingEntityId { get; set; } = default!;

    protected TUpdateInput EditingEntity { get; set; } = new();

    protected Modal CreateModal { get; set; } = default!;

    protected Modal EditModal { get; set; } = default!;

    protected Validations? CreateValidationsRef { get; set; }

    protected Validations? EditValidationsRef { get; set; }

    protected List<BreadcrumbItem> BreadcrumbItems { get; } = new();

    protected DataGridEntityActionsColumn<TGetListOutputDto> EntityActionsColumn { get; set; } = default!;

    /// <summary>Columns described in code (SetTableColumnsAsync).</summary>
    protected List<object> Columns { get; } = new();

    protected string? CreatePolicyName { get; set; }

    protected string? UpdatePolicyName { get; set; }

    protected string? DeletePolicyName { get; set; }

    public bool HasCreatePermission { get; set; }

    public bool HasUpdatePermission { get; set; }

    public bool HasDeletePermission { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
        await SetEntityActionsAsync();
        await SetTableColumnsAsync();
        await SetToolbarItemsAsync();
        await SetBreadcrumbItemsAsync();
    }

    /// <summary>A policy left unset grants the action.</summary>
    protected virtual async Task SetPermissionsAsync()
    {
        HasCreatePermission = await IsGrantedAsync(CreatePolicyName);
        HasUpdatePermission = await IsGrantedAsync(UpdatePolicyName);
        HasDeletePermission = await IsGrantedAsync(DeletePolicyName);
    }

    private async Task<bool> IsGrantedAsync(string? policyName) =>
        policyName == null || await AuthorizationService.IsGrantedAsync(policyName);

    protected virtual ValueTask SetBreadcrumbItemsAsync() => ValueTask.CompletedTask;

    protected virtual ValueTask SetToolbarItemsAsync() => ValueTask.CompletedTask;

    protected virtual ValueTask SetEntityActionsAsync() => ValueTask.CompletedTask;

    protected virtual ValueTask SetTableColumnsAsync() => ValueTask.CompletedTask;

    /// <summary>Starts the code-described columns afresh for the given list item type.</summary>
    protected virtual ValueTask SetCommonPropertiesAsync(TGetListOutputDto entity)
    {
        Columns.Clear();
        return ValueTask.CompletedTask;
    }

    protected virtual async Task GetEntitiesAsync()
    {
        try
        {
            if (GetListInput is PagedAndSortedResultRequestDto pageInput)
            {
                pageInput.Sorting = CurrentSorting;
                pageInput.SkipCount = (CurrentPage - 1) * PageSize;
                pageInput.MaxResultCount = PageSize;
            }

            var result = await AppService.GetListAsync(GetListInput);
            Entities = result.Items;
            TotalCount = (int)result.TotalCount;
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task SearchEntitiesAsync()
    {
        CurrentPage = 1;
        await GetEntitiesAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Reads the page the grid asks for, sorted by the grid's sorted column (e.g. "CreationTime DESC").</summary>
    protected virtual async Task OnDataGridReadAsync(DataGridReadDataEventArgs<TGetListOutputDto> e)
    {
        var sorting = string.Join(",", e.Columns
            .Where(c => c.SortDirection != SortDirection.Default)
            .Select(c => c.SortField + (c.SortDirection == SortDirection.Descending ? " DESC" : "")));
        CurrentSorting = sorting.Length > 0 ? sorting : null;

        CurrentPage = e.Page;
        await GetEntitiesAsync();
        await InvokeAsync(StateHasChanged);
    }

    protected virtual async Task OpenCreateModalAsync()
    {
        try
        {
            if (CreateValidationsRef != null)
            {
                await CreateValidationsRef.ClearAll();
            }

            NewEntity = new TCreateInput();
            // Shows the modal without checking CreatePolicyName in this stub, whereas ABP's page
            // base checks the create policy first and refuses when it is not granted.
            await InvokeAsync(CreateModal.Show);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual Task CloseCreateModalAsync() => InvokeAsync(CreateModal.Hide);

    /// <summary>A click outside the dialog does not close it.</summary>
    protected virtual Task ClosingCreateModal(ModalClosingEventArgs eventArgs)
    {
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.FocusLostClosing;
        return Task.CompletedTask;
    }

    protected virtual async Task OpenEditModalAsync(TGetListOutputDto entity)
    {
        try
        {
            if (EditValidationsRef != null)
            {
                await EditValidationsRef.ClearAll();
            }

            EditingEntityId = entity.Id;
            // Loads the entity without checking UpdatePolicyName in this stub, unlike ABP's page
            // base, which checks the update policy before opening the edit modal.
            var entityDto = await AppService.GetAsync(EditingEntityId);
            EditingEntity = ObjectMapper.Map<TGetOutputDto, TUpdateInput>(entityDto);
            await InvokeAsync(EditModal.Show);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual Task CloseEditModalAsync() => InvokeAsync(EditModal.Hide);

    protected virtual Task ClosingEditModal(ModalClosingEventArgs eventArgs)
    {
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.FocusLostClosing;
        return Task.CompletedTask;
    }

    protected virtual async Task CreateEntityAsync()
    {
        try
        {
            if (CreateValidationsRef != null && !await CreateValidationsRef.ValidateAll())
            {
                return;
            }

            // Calls the app service without checking CreatePolicyName here, whereas ABP's page
            // base checks the create policy again before creating.
            await AppService.CreateAsync(NewEntity);
            await OnCreatedEntityAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task OnCreatedEntityAsync()
    {
        NewEntity = new TCreateInput();
        await GetEntitiesAsync();
        await InvokeAsync(CreateModal.Hide);
    }

    protected virtual async Task UpdateEntityAsync()
    {
        try
        {
            if (EditValidationsRef != null && !await EditValidationsRef.ValidateAll())
            {
                return;
            }

            // Calls the app service without checking UpdatePolicyName here, whereas ABP's page
            // base checks the update policy again before updating.
            await AppService.UpdateAsync(EditingEntityId, EditingEntity);
            await GetEntitiesAsync();
            await InvokeAsync(EditModal.Hide);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>Deletes at once; the EntityAction that calls this asks for confirmation first.</summary>
    protected virtual async Task DeleteEntityAsync(TGetListOutputDto entity)
    {
        try
        {
            // Deletes without checking DeletePolicyName in this stub, unlike ABP's page base,
            // which checks the delete policy before calling the app service.
            await AppService.DeleteAsync(entity.Id);
            await GetEntitiesAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual string GetDeleteConfirmationMessage(TGetListOutputDto entity) => L["AreYouSure"];
}
