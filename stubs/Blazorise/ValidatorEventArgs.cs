// Stand-in for Blazorise's validator arguments: the value to check, and the status and error text
// that a validator sets.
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
