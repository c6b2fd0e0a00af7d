// Stand-in for Blazorise's input base: the bound value, the Validation around the input (told of each
// change) and the invalid state it shows.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;

namespace Blazorise;

public abstract class BaseInputComponent<TValue> : BaseComponent, IValidationInput, IDisposable
{
    private TValue? _lastBoundValue;
    private bool _initialized;

    [CascadingParameter] protected Validation? ParentValidation { get; set; }

    [Parameter] public string? Placeholder { get; set; }

    [Parameter] public bool Autofocus { get; set; }

    /// <summary>The input's feedback (validation messages).</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected TValue? CurrentValue { get; set; }

    /// <summary>The value the parent binds (Value, Text or Checked).</summary>
    protected abstract TValue? BoundValue { get; }

    protected abstract EventCallback<TValue> BoundValueChanged { get; }

    protected abstract LambdaExpression? BoundValueExpression { get; }

    object? IValidationInput.ValidationValue => CurrentValue;

    LambdaExpression? IValidationInput.ValidationExpression => BoundValueExpression;

    protected string InputClass(string baseClass) =>
        CssClass(baseClass, ParentValidation?.Status == ValidationStatus.Error ? "is-invalid" : null);

    protected override void OnInitialized()
    {
        if (ParentValidation != null)
        {
            ParentValidation.Register(this);
            ParentValidation.StatusChanged += StateHasChanged;
        }
    }

    /// <summary>The bound value is taken when the parent changes it; otherwise the input keeps what the user chose.</summary>
    protected override void OnParametersSet()
    {
        if (!_initialized || !EqualityComparer<TValue>.Default.Equals(BoundValue, _lastBoundValue))
        {
            CurrentValue = _lastBoundValue = BoundValue;
            _initialized = true;
        }
    }

    protected async Task SetValueAsync(TValue? value)
    {
        CurrentValue = value;
        await BoundValueChanged.InvokeAsync(value!);
        ParentValidation?.NotifyInputChanged();
    }

    public void Dispose()
    {
        if (ParentValidation != null)
        {
            ParentValidation.Unregister(this);
            ParentValidation.StatusChanged -= StateHasChanged;
        }
    }
}
