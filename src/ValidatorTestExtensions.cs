/*
 * TestValidate runs a validator with true as its second argument and wraps the messages in a
 * ValidationResult. The other two helpers assert that errors are present or absent on a
 * lambda-selected path of a TestValidationResult.
 */
using System.Linq.Expressions;

namespace SELVILOR.Validation;

public static class ValidatorTestExtensions
{
    /// <summary>
    /// Convenience extension to validate an instance and return a fluent ValidationResult.
    /// Use in tests to reduce boilerplate.
    /// </summary>
    public static ValidationResult<T> TestValidate<T>(this IValidator<T> validator,
        T instance)
    {
        // ToList fixes the messages in a list so every later assertion reads the same items.
        var messages = validator.Validate(instance, true).ToList();
        return new ValidationResult<T>(messages);
    }

    public static void ShouldHaveErrorsFor<T, TProp>(
        this TestValidationResult<T> result,
        Expression<Func<T, TProp>> expression)
    {
        // HasErrorFor also matches dotted children, so an error on "Address.City" satisfies x =>
        // x.Address.
        var path = expression.GetPropertyPath();

        if (!result.HasErrorFor(path))
        {
            throw new Exception("");
        }
    }

    public static void ShouldNotHaveErrorsFor<T, TProp>(
        this TestValidationResult<T> result, Expression<Func<T, TProp>> expression)
    {
        var path = expression.GetPropertyPath();

        if (result.HasErrorFor(path))
        {
            throw new Exception("");
        }
    }
}
