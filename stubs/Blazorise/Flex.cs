// Stand-in for Blazorise's fluent flex and gap rules (Flex.JustifyContent.End.AlignItems.Center,
// Flex.AlignItems.Center.JustifyContent.Center, Flex.Grow.Is1, Gap.Is2): the Bootstrap classes they build.
namespace Blazorise;

public class Flex
{
    internal Flex(string @class)
    {
        Class = @class;
    }

    public static FlexRule JustifyContent => new(string.Empty, "justify-content");

    public static FlexRule AlignItems => new(string.Empty, "align-items");

    public static FlexRule Grow => new(string.Empty, "flex-grow");

    public string Class { get; }
}

/// <summary>The flex classes so far, to which another rule can be added.</summary>
public sealed class FlexRules : Flex
{
    internal FlexRules(string @class)
        : base(@class)
    {
    }

    public new FlexRule JustifyContent => new(Class, "justify-content");

    public new FlexRule AlignItems => new(Class, "align-items");
}

public sealed class FlexRule
{
    private readonly string _classes;
    private readonly string _rule;

    internal FlexRule(string classes, string rule)
    {
        _classes = classes;
        _rule = rule;
    }

    public FlexRules Start => With("start");

    public FlexRules End => With("end");

    public FlexRules Center => With("center");

    public FlexRules Between => With("between");

    public FlexRules Is1 => With("1");

    private FlexRules With(string value) => new($"{_classes} {_rule}-{value}".Trim());
}

public sealed class Gap
{
    private Gap(string size)
    {
        Class = "gap-" + size;
    }

    public static Gap Is1 => new("1");

    public static Gap Is2 => new("2");

    public static Gap Is3 => new("3");

    public string Class { get; }
}
