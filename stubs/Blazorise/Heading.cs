// Stand-in for Blazorise's Heading: an h1..h6 element of the given size and text color.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public class Heading : BaseComponent
{
    [Parameter] public HeadingSize Size { get; set; } = HeadingSize.Is3;

    [Parameter] public TextColor TextColor { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h" + (int)Size);
        builder.AddAttribute(1, "class", CssClass(TextColor.Name()));
        builder.AddAttribute(2, "style", Style);
        builder.AddMultipleAttributes(3, Attributes);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
