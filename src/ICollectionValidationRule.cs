/*
 * Contract for a rule that validates a collection inside a model.
 */
namespace SELVILOR.Validation;

public interface ICollectionValidationRule<in T>
{
    IEnumerable<ValidationMessage> Validate(T model, bool runOnFailure = true);
}
