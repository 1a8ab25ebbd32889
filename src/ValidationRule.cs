namespace SELVILOR.Validation;

/// <summary>
/// One rule for one property of T; builders fill in its mutable members after it is created.
/// </summary>
public sealed record ValidationRule<T>
{
    /// <summary>Full property path (e.g. "Address.Street").</summary>
    public required string PropertyPath { get; init; }

    /// <summary>
    /// Reads the property value from a model.
    /// </summary>
    public required Func<T, object?> PropertySelector { get; set; }

    /// <summary>
    /// Selects the object that owns the captured field. Defaults to the model itself.
    /// </summary>
    public Func<T, object?> FieldModelSelector { get; init; } = static model => model;

    /// <summary>
    /// The property name of the captured field.
    /// </summary>
    public string? FieldName { get; init; }

    /// <summary>Predicate that returns true when validation fails.</summary>
    public Func<T, bool>? Condition { get; set; }

    /// <summary>Sub-messages collected by a nested validator.</summary>
    public IEnumerable<ValidationMessage> SubMessages { get; set; } = [];

    /// <summary>If defined, the rule is only executed when this predicate is true.</summary>
    public Func<T, bool>? RunCondition { get; set; }

    /// <summary>Customizable error message.</summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Optional callback invoked when this field's condition fails.
    /// Useful for decoupling cross-field logic from the main validator.
    /// </summary>
    public Action<T>? OnFailure { get; set; }
}
