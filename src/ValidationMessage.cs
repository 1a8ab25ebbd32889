namespace SELVILOR.Validation;

public readonly record struct ValidationMessage
{
    public required string PropertyPath { get; init; }
    /// <summary>The model container the field belongs to.</summary>
    public object? FieldModel { get; init; }
    /// <summary>
    /// Last member name of the rule's selector, e.g. "Street" for Address.Street.
    /// </summary>
    public string? FieldName { get; init; }
    public required string Message { get; init; }
}
