// Stand-in for Blazorise's fluent padding (Padding.Is3.OnY.Is4.OnX) and shadows: the Bootstrap classes they build.
namespace Blazorise;

public static class Padding
{
    public static FluentPadding Is0 => new FluentPadding().Is0;

    public static FluentPadding Is3 => new FluentPadding().Is3;
}

public sealed class FluentPadding
{
    private readonly List<(string Size, string Side)> _rules = new();

    public FluentPadding Is0 => Add("0");

    public FluentPadding Is1 => Add("1");

    public FluentPadding Is2 => Add("2");

    public FluentPadding Is3 => Add("3");

    public FluentPadding Is4 => Add("4");

    public FluentPadding OnX => Side("x");

    public FluentPadding OnY => Side("y");

    public string Class => string.Join(" ", _rules.Select(r => $"p{r.Side}-{r.Size}"));

    private FluentPadding Add(string size)
    {
        _rules.Add((size, ""));
        return this;
    }

    private FluentPadding Side(string side)
    {
        _rules[^1] = (_rules[^1].Size, side);
        return this;
    }
}

public enum Shadow { Default, None, Small, Large }

public enum IconStyle { Solid, Regular, Light }

/// <summary>Validators for Validation.Validator.</summary>
public static class ValidationRule
{
    public static void None(ValidatorEventArgs e) => e.Status = ValidationStatus.Success;

    public static void IsNotEmpty(ValidatorEventArgs e) =>
        e.Status = string.IsNullOrWhiteSpace(e.Value?.ToString()) ? ValidationStatus.Error : ValidationStatus.Success;
}
