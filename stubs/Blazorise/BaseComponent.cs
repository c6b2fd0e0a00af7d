// Stand-in for Blazorise's component base: the Class, Style and Margin that every component takes,
// and the unmatched HTML attributes (e.g. maxlength, @onclick) passed on to its element.
using Microsoft.AspNetCore.Components;

namespace Blazorise;

public abstract class BaseComponent : ComponentBase
{
    [Parameter] public string? Class { get; set; }

    [Parameter] public string? Style { get; set; }

    [Parameter] public Margin? Margin { get; set; }

    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? Attributes { get; set; }

    /// <summary>The non-empty class names joined, then Margin and Class.</summary>
    protected string CssClass(params string?[] names) =>
        string.Join(" ", names.Append(Margin?.Class).Append(Class).Where(n => !string.IsNullOrEmpty(n)));
}
