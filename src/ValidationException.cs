/*
 * An exception whose Errors stay empty unless the two-argument constructor supplies messages.
 */
namespace SELVILOR.Validation;

public class ValidationException(string message) : Exception(message)
{
    public IEnumerable<ValidationMessage> Errors { get; } = [];

    public ValidationException(string message, IEnumerable<ValidationMessage> errors)
        : this(message) => Errors = errors;
}
