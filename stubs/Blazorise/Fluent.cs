// Stand-in for Blazorise's fluent padding and border (Padding.Is3.OnY, Border.Is0): the Bootstrap classes
// they build; and the bar and dropdown-toggle kinds.
namespace Blazorise;

/// <summary>A padding class (p-3, py-3, ...) of a size and, after OnX/OnY, a side.</summary>
public sealed class Padding
{
    private readonly string _size;
    private readonly string _side;

    private Padding(string size, string side = "")
    {
        _size = size;
        _side = side;
    }

    public static Padding Is0 => new("0");

    public static Padding Is1 => new("1");

    public static Padding Is2 => new("2");

    public static Padding Is3 => new("3");

    public Padding OnX => new(_size, "x");

    public Padding OnY => new(_size, "y");

    public string Class => $"p{_side}-{_size}";
}

public sealed class Border
{
    private Border(string @class)
    {
        Class = @class;
    }

    public static Border Is0 => new("border-0");

    public string Class { get; }
}

public enum BarMode { Horizontal, Tabs }

public enum DropdownToggleType { Button, Link }
