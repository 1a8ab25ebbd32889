/*
 * Contract for validating a model and lazily yielding messages.
 */
namespace SELVILOR.Validation;

public interface IValidator<in T>
{
    IEnumerable<ValidationMessage> Validate(T model, bool runOnFailure = true);
}
