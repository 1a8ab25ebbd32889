/*
 * Fluent test assertions over validation messages. Each check throws ValidationException when it
 * fails and otherwise returns the same result, so checks chain. Paths come from member-access
 * lambdas via GetPropertyPath.
 */
using System.Linq.Expressions;

namespace SELVILOR.Validation;

public class ValidationResult<T>(
    IEnumerable<ValidationMessage> messages)
{
    public ValidationResult<T> ShouldHaveErrorsFor(
        Expression<Func<T, object>> selector)
    {
        var path = selector.GetPropertyPath();
        // A path matches itself and its children, "Address.City" or "Lines[2]", but not
        // "AddressLine"; an empty path matches every message.
        if (!messages.Any(m =>
                m.PropertyPath.StartsWith(path) && (path.Length == 0 || m.PropertyPath.Length == path.Length || m.PropertyPath[path.Length] is '.' or '[')))
        {
            throw new ValidationException(
                $"Expected errors for '{path}' but none found.");
        }

        return this;
    }

    public ValidationResult<T> ShouldNotHaveErrorsFor(
        Expression<Func<T, object>> selector)
    {
        var path = selector.GetPropertyPath();
        // This uses the same path match, inverted: any message on the path or on a nested child
        // fails the check.
        if (messages.Any(m =>
                m.PropertyPath.StartsWith(path) && (path.Length == 0 || m.PropertyPath.Length == path.Length || m.PropertyPath[path.Length] is '.' or '[')))
        {
            throw new ValidationException(
                $"Expected no errors for '{path}' but some found.");
        }

        return this;
    }

    public ValidationResult<T> WithMessage(string expected)
    {
        // The exact text is compared against every message, regardless of path. An empty message
        // set always throws, because All is true on no items.
        if (messages.All(m => m.Message != expected))
        {
            throw new ValidationException(
                $"Expected message '{expected}' but it was not found.");
        }

        return this;
    }

    public ValidationResult<T> ShouldNotHaveAnyErrors()
    {
        if (messages.Any())
        {
            // The error text lists each error as "path - message", one per line, after the
            // heading.
            throw new ValidationException(
                $"Expected no errors but found errors on: {Environment.NewLine}" +
                string.Join(Environment.NewLine, messages.Select(x => $"{x.PropertyPath} - {x.Message}")));
        }

        return this;
    }
}
