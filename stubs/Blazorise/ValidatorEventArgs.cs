// Stand-in for Blazorise's validator arguments: the value to check, and the status and error text
// that a validator sets; and the ready-made validators of ValidationRule.
namespace Blazorise;

public class ValidatorEventArgs : EventArgs
{
    public ValidatorEventArgs(object? value)
    {
        Value = value;
    }

    public object? Value { get; }

    public ValidationStatus Status { get; set; }

    public string? ErrorText { get; set; }
}

public static class ValidationRule
{
    /// <summary>Accepts every value.</summary>
    public static void None(ValidatorEventArgs e) => e.Status = ValidationStatus.Success;

    /// <summary>Accepts a value whose text is not empty or white space.</summary>
    public static void IsNotEmpty(ValidatorEventArgs e) =>
        e.Status = string.IsNullOrWhiteSpace(e.Value?.ToString()) ? ValidationStatus.Error : ValidationStatus.Success;
}
