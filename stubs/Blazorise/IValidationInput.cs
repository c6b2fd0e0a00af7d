// Stand-in for the link between a Blazorise input and the Validation around it: the input's current
// value and the expression of the member it is bound to.
using System.Linq.Expressions;

namespace Blazorise;

public interface IValidationInput
{
    object? ValidationValue { get; }

    LambdaExpression? ValidationExpression { get; }
}
