/*
 * Wraps validation messages for test assertions and filters them by property path, where a path
 * matches itself and any dotted child. ValidationErrorAssertion checks that some message for its
 * path equals an expected text.
 */
namespace SELVILOR.Validation;

public class TestValidationResult<T>(IEnumerable<ValidationMessage> messages)
{
    public bool HasErrorFor(string propertyPath)
    {
        // For "Address", both "Address" and "Address.City" match, but "AddressLine" does not.
        return messages.Any(x =>
            x.PropertyPath == propertyPath ||
            x.PropertyPath.StartsWith(propertyPath + "."));
    }

    public IEnumerable<string> MessageFor(string propertyPath)
    {
        return messages
            .Where(x =>
                x.PropertyPath == propertyPath ||
                x.PropertyPath.StartsWith(propertyPath + "."))
            .Select(x => x.Message);
    }

    public IEnumerable<ValidationMessage> AllMessages => messages;
    public bool IsValid => !AllMessages.Any();
}

public class ValidationErrorAssertion<T>(TestValidationResult<T> result, string propertyPath)
{
    public ValidationErrorAssertion<T> WithMessage(string expectedMessage)
    {
        // ToArray lets Contains and the failure text read the same items.
        var messages = result.MessageFor(propertyPath).ToArray();

        if (messages.Contains(expectedMessage))
        {
            return this;
        }

        var found = string.Join(", ", messages);
        throw new Exception($"expected {expectedMessage} but found {found}");
    }
}
