// Stand-in for Blazorise's enumerations that the module's markup names, each with the Bootstrap
// class name it stands for.
namespace Blazorise;

public enum Color { Default, Primary, Secondary, Success, Danger, Warning, Info, Light, Dark, Link }

public enum TextColor { Default, Primary, Secondary, Success, Danger, Warning, Info, Light, Dark, Body, Muted, White }

public enum ButtonType { Button, Submit, Reset, Link }

public enum Size { Default, ExtraSmall, Small, Medium, Large, ExtraLarge }

public enum ModalSize { Default, Small, Large, ExtraLarge, Fullscreen }

public enum HeadingSize { Is1 = 1, Is2, Is3, Is4, Is5, Is6 }

public enum IconSize { Default, Small, Large, x2, x3, x4, x5 }

public enum TextRole { Text, Password, Email, Search, Url, Telephone }

public enum AddonType { Body, Start, End }

public enum ColumnSize { Default, IsAuto, Is1, Is2, Is3, Is4, Is5, Is6, Is7, Is8, Is9, Is10, Is11, Is12, IsHalf, IsFull }

public enum ValidationStatus { None, Success, Error }

public enum CloseReason { None, UserClosing, FocusLostClosing, EscapeClosing }

public enum TextAlignment { Default, Start, Center, End, Justified }

public enum SortDirection { Default, Ascending, Descending }

public enum Display { Always, None, Block, Inline, InlineBlock, Flex }

public enum TooltipPlacement { Top, Bottom, Start, End }

public static class BlazoriseClassNames
{
    public static string Name(this Color color) => color == Color.Default ? "secondary" : color.ToString().ToLowerInvariant();

    public static string? Name(this TextColor color) => color == TextColor.Default ? null : "text-" + color.ToString().ToLowerInvariant();

    public static string? Name(this Size size) => size switch { Size.Small or Size.ExtraSmall => "sm", Size.Large or Size.ExtraLarge => "lg", _ => null };

    public static string? Name(this IconSize size) => size switch
    {
        IconSize.Default => null,
        IconSize.Small => "fa-sm",
        IconSize.Large => "fa-lg",
        _ => "fa-" + size.ToString()
    };

    public static string Name(this ColumnSize size) => size switch
    {
        ColumnSize.Default => "col",
        ColumnSize.IsAuto => "col-auto",
        ColumnSize.IsHalf => "col-6",
        ColumnSize.IsFull => "col-12",
        _ => "col-" + size.ToString()[2..]
    };
}
