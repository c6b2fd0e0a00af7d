// Stand-in for Blazorise's fluent padding and border (Padding.Is3.OnY, Border.Is0): the Bootstrap classes
// they build; and the bar and dropdown-toggle kinds.
namespace Blazorise;

/// <summary>A padding class (p-3, py-3, ...) of a size and, after OnX/OnY, a side; a further size after it
/// adds a second class (Padding.Is3.OnY.Is4.OnX: py-3 px-4).</summary>
public sealed class Padding
{
    private readonly string _size;
    private readonly string _side;
    private readonly Padding? _previous;

    private Padding(string size, string side = "", Padding? previous = null)
    {
        _size = size;
        _side = side;
        _previous = previous;
    }

    public static Padding Is0 => new("0");

    public static Padding Is1 => new("1");

    public static Padding Is2 => new("2");

    public static Padding Is3 => new("3");

    public Padding Is4 => new("4", "", this);

    public Padding OnX => new(_size, "x", _previous);

    public Padding OnY => new(_size, "y", _previous);

    public string Class => (_previous == null ? null : _previous.Class + " ") + $"p{_side}-{_size}";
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
