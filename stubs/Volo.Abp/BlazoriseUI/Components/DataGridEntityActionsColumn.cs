// Stand-in for the framework's entity actions column: a DataGrid column, captioned "Actions", whose
// cells hold each row's EntityActions. Code-described columns (SetTableColumnsAsync) construct it
// with its options.
using Blazorise.DataGrid;
using Localization.Resources.AbpUi;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Volo.Abp.BlazoriseUI.Components;

public class DataGridEntityActionsColumn<TItem> : DataGridColumn<TItem>
{
    [ActivatorUtilitiesConstructor]
    public DataGridEntityActionsColumn()
    {
        Sortable = false;
    }

    public DataGridEntityActionsColumn(EntityActionsColumnOptions options, DataGridEntityActionsColumn<TItem>? column) : this()
    {
        Options = options;
        Column = column;
    }

    [Inject] private IStringLocalizer<AbpUiResource> UiLocalizer { get; set; } = default!;

    public EntityActionsColumnOptions? Options { get; }

    /// <summary>The grid's column this description stands for.</summary>
    public DataGridEntityActionsColumn<TItem>? Column { get; }

    public string? DisplayName { get; set; }

    protected override void OnParametersSet()
    {
        Caption ??= UiLocalizer["Actions"];
        Sortable = false;
    }
}
