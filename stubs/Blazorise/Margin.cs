// Stand-in for Blazorise's fluent margin (Margin.Is2.FromTop): the Bootstrap spacing class it builds.
namespace Blazorise;

public sealed class Margin
{
    private readonly string _size;
    private readonly string _side;

    private Margin(string size, string side = "")
    {
        _size = size;
        _side = side;
    }

    public static Margin Is0 => new("0");

    public static Margin Is1 => new("1");

    public static Margin Is2 => new("2");

    public static Margin Is3 => new("3");

    public static Margin Is4 => new("4");

    public Margin FromTop => new(_size, "t");

    public Margin FromBottom => new(_size, "b");

    public Margin FromStart => new(_size, "s");

    public Margin FromEnd => new(_size, "e");

    public string Class => $"m{_side}-{_size}";
}
