// Stand-in for Blazorise's DataGridMultiSelectColumn: a column of check boxes that tick rows into the
// DataGrid's SelectedRows.
using Microsoft.AspNetCore.Components;

namespace Blazorise.DataGrid;

public class DataGridMultiSelectColumn<TItem> : DataGridColumn<TItem>
{
    public DataGridMultiSelectColumn()
    {
        Sortable = false;
        DisplayTemplate = context => builder =>
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "checkbox");
            builder.AddAttribute(2, "class", "form-check-input");
            builder.AddAttribute(3, "checked", ParentDataGrid?.IsSelected(context.Item) == true);
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => ParentDataGrid?.SelectAsync(context.Item, e.Value is true) ?? Task.CompletedTask));
            builder.CloseElement();
        };
    }
}
