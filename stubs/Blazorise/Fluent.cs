// Stand-in for Blazorise's fluent utilities that the module's markup names (Flex.JustifyContent.Between,
// Padding.Is3.OnY, Gap.Is1, Border.Is0): each builds the Bootstrap classes it stands for.
namespace Blazorise;

public interface IFluentFlex
{
    string Class { get; }
}

public interface IFluentSpacing
{
    string Class { get; }
}

public interface IFluentGap
{
    string Class { get; }
}

public interface IFluentBorder
{
    string Class { get; }
}

public static class Flex
{
    public static FluentFlex JustifyContent => new FluentFlex().JustifyContent;

    public static FluentFlex AlignItems => new FluentFlex().AlignItems;

    public static FluentFlex Grow => new FluentFlex().Grow;
}

/// <summary>Flex classes: a group (JustifyContent, AlignItems, Grow), then its value.</summary>
public sealed class FluentFlex : IFluentFlex
{
    private readonly List<string> _classes = new();
    private string _group = string.Empty;

    public FluentFlex JustifyContent => Group("justify-content");

    public FluentFlex AlignItems => Group("align-items");

    public FluentFlex Grow => Group("flex-grow");

    public FluentFlex Start => Value("start");

    public FluentFlex End => Value("end");

    public FluentFlex Center => Value("center");

    public FluentFlex Between => Value("between");

    public FluentFlex Is0 => Value("0");

    public FluentFlex Is1 => Value("1");

    public string Class => string.Join(" ", _classes);

    private FluentFlex Group(string group)
    {
        _group = group;
        return this;
    }

    private FluentFlex Value(string value)
    {
        _classes.Add($"{_group}-{value}");
        return this;
    }
}

/// <summary>A spacing class (p-3, py-3, ...) of a size and, after OnX/OnY, a side.</summary>
public sealed class FluentSpacing : IFluentSpacing
{
    private readonly string _prefix;
    private readonly string _size;
    private readonly string _side;

    internal FluentSpacing(string prefix, string size, string side = "")
    {
        _prefix = prefix;
        _size = size;
        _side = side;
    }

    public FluentSpacing OnX => new(_prefix, _size, "x");

    public FluentSpacing OnY => new(_prefix, _size, "y");

    public string Class => $"{_prefix}{_side}-{_size}";
}

public static class Padding
{
    public static FluentSpacing Is0 => new("p", "0");

    public static FluentSpacing Is1 => new("p", "1");

    public static FluentSpacing Is2 => new("p", "2");

    public static FluentSpacing Is3 => new("p", "3");
}

public sealed class FluentGap : IFluentGap
{
    internal FluentGap(string size)
    {
        Class = "gap-" + size;
    }

    public string Class { get; }
}

public static class Gap
{
    public static FluentGap Is1 => new("1");

    public static FluentGap Is2 => new("2");
}

public sealed class FluentBorder : IFluentBorder
{
    internal FluentBorder(string @class)
    {
        Class = @class;
    }

    public string Class { get; }
}

public static class Border
{
    public static FluentBorder Is0 => new("border-0");
}

public enum BarMode { Horizontal, Tabs }

public enum DropdownToggleType { Button, Link }
