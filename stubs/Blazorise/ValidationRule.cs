// Stand-in for Blazorise's validation rules: validators that pass everything, or require a value.
namespace Blazorise;

public static class ValidationRule
{
    public static void None(ValidatorEventArgs e) => e.Status = ValidationStatus.Success;

    public static void IsNotEmpty(ValidatorEventArgs e) =>
        e.Status = string.IsNullOrWhiteSpace(e.Value?.ToString()) ? ValidationStatus.Error : ValidationStatus.Success;
}
