// Stand-in for Blazorise's DataGrid event arguments: the page and sorting that ReadData asks for, the
// sort a header click sets, the row a mouse event came from, and what a cell template gets.
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise.DataGrid;

public enum DataGridSelectionMode { Single, Multiple }

public class DataGridColumnInfo
{
    public DataGridColumnInfo(string field, SortDirection sortDirection)
    {
        Field = field;
        SortDirection = sortDirection;
    }

    public string Field { get; }

    /// <summary>The field to sort by; the column's Field.</summary>
    public string SortField => Field;

    public SortDirection SortDirection { get; }
}

public class DataGridReadDataEventArgs<TItem> : EventArgs
{
    public DataGridReadDataEventArgs(int page, int pageSize, IEnumerable<DataGridColumnInfo> columns)
    {
        Page = page;
        PageSize = pageSize;
        Columns = columns;
    }

    /// <summary>The page to read, from 1.</summary>
    public int Page { get; }

    public int PageSize { get; }

    public IEnumerable<DataGridColumnInfo> Columns { get; }
}

/// <summary>A column's sort, changed by a header click.</summary>
public class DataGridSortChangedEventArgs : EventArgs
{
    public DataGridSortChangedEventArgs(string sortField, SortDirection sortDirection)
    {
        SortField = sortField;
        SortDirection = sortDirection;
    }

    public string SortField { get; }

    public SortDirection SortDirection { get; }
}

public class DataGridRowMouseEventArgs<TItem> : EventArgs
{
    public DataGridRowMouseEventArgs(TItem item, MouseEventArgs mouseEventArgs)
    {
        Item = item;
        MouseEventArgs = mouseEventArgs;
    }

    public TItem Item { get; }

    public MouseEventArgs MouseEventArgs { get; }
}

public class BaseTemplateContext<TItem>
{
    public BaseTemplateContext(TItem item)
    {
        Item = item;
    }

    public TItem Item { get; }
}

public class CellDisplayContext<TItem> : BaseTemplateContext<TItem>
{
    public CellDisplayContext(TItem item) : base(item)
    {
    }
}
