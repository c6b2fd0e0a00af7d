// Stand-in for Blazorise's NumericInput: the same number input as NumericEdit.
namespace Blazorise;

public class NumericInput<TValue> : NumericEdit<TValue>
{
}
