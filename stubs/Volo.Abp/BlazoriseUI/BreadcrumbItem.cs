// Stand-in for the framework's breadcrumb item: a text, with an optional link, shown by PageHeader.
namespace Volo.Abp.BlazoriseUI;

public class BreadcrumbItem
{
    public BreadcrumbItem(string text, string? url = null)
    {
        Text = text;
        Url = url;
    }

    public string Text { get; }

    public string? Url { get; }
}
