// Stand-in for the framework's page toolbar: the toolbar a page passes to its PageHeader, and the
// contributors that may add to page toolbars (those registered in the services).
namespace Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;

public class PageToolbar
{
}

public interface IPageToolbarContributor
{
}
