// Stand-in for Blazorise's fluent flex and gap rules (Flex.JustifyContent.End.AlignItems.Center,
// Gap.Is2): the Bootstrap classes they build.
namespace Blazorise;

public sealed class Flex
{
    internal Flex(string @class)
    {
        Class = @class;
    }

    public static FlexRule JustifyContent => new(string.Empty, "justify-content");

    public FlexRule AlignItems => new(Class, "align-items");

    public string Class { get; }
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

    public Flex Start => With("start");

    public Flex End => With("end");

    public Flex Center => With("center");

    public Flex Between => With("between");

    private Flex With(string value) => new($"{_classes} {_rule}-{value}".Trim());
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
