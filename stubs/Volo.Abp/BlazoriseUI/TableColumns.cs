// Stand-in for the framework's code-described table columns: a column of one property of the list
// item (title, sorting, filtering, width, alignment, display format), the options of an entity
// actions column, and which CRUD operations a page manages.
using System.Linq.Expressions;
using Blazorise;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;

namespace Volo.Abp.BlazoriseUI;

public class PropertyColumn<TItem, TProperty>
{
    public PropertyColumn(Expression<Func<TItem, TProperty>> property)
    {
        Property = property;
    }

    public Expression<Func<TItem, TProperty>> Property { get; }

    public string? Title { get; set; }

    public bool Sortable { get; set; }

    public bool Filterable { get; set; }

    public string? Width { get; set; }

    public TextAlignment TextAlignment { get; set; }

    /// <summary>A composite format of the value, e.g. "{0:g}".</summary>
    public string? DisplayFormat { get; set; }
}

public class EntityActionsColumnOptions
{
    public EntityActionsColumnOptions(IServiceProvider serviceProvider, IReadOnlyList<IPageToolbarContributor> toolbarContributors)
    {
        ServiceProvider = serviceProvider;
        ToolbarContributors = toolbarContributors;
    }

    public IServiceProvider ServiceProvider { get; }

    public IReadOnlyList<IPageToolbarContributor> ToolbarContributors { get; }
}

[Flags]
public enum AbpCrudPageOperations
{
    None = 0,
    Create = 1,
    Update = 2,
    Delete = 4,
    All = Create | Update | Delete
}
