/*
 * Tests the assertion helpers, which wrap a validator's messages in a result object whose Should
 * calls throw when an expectation does not hold. Path matching covers a property and everything
 * nested below it, but not a path that merely shares its leading text. The expression helpers turn
 * member lambdas into dotted paths, last-member field names and selectors for the object that owns
 * the field.
 */
using System.Linq.Expressions;

namespace SELVILOR.Validation.Tests;

public class AssertionTests
{
    /// <summary>
    /// Invalid fails the Age rule, because Age is 0, and the nested City rule, because City is
    /// null, but passes AddressLine.
    /// </summary>
    private static readonly Rules<Person> Validator = new(v =>
    {
        v.RuleFor(x => x.Age).GreaterThan(0).WithMessage("Age must be positive");
        v.RuleFor(x => x.Address!).SetValidator(new AddressValidator());
        v.RuleFor(x => x.AddressLine).NotEmpty().WithMessage("Line is required");
    });

    private static readonly Person Invalid = new() { Address = new Address(), AddressLine = "1 Main St" };

    [Fact]
    public void TestValidate_assertions_throw_ValidationException_when_they_do_not_hold()
    {
        var result = Validator.TestValidate(Invalid);

        // Each assertion returns an object that accepts further assertions, so the checks can be
        // chained.
        result.ShouldHaveErrorsFor(x => x.Age).WithMessage("Age must be positive")
            .ShouldHaveErrorsFor(x => x.Address!.City!).ShouldNotHaveErrorsFor(x => x.Name!);
        Assert.Throws<ValidationException>(() => result.ShouldHaveErrorsFor(x => x.Name!));
        Assert.Throws<ValidationException>(() => result.ShouldNotHaveErrorsFor(x => x.Age));
        Assert.Throws<ValidationException>(() => result.WithMessage("Name is required"));
        // The exception text lists each error as path - message, which is the form the Contains
        // check reads.
        var error = Assert.Throws<ValidationException>(() => result.ShouldNotHaveAnyErrors());
        Assert.Contains("Address.City - City is required", error.Message);
        Validator.TestValidate(new Person { Age = 1, AddressLine = "1 Main St" }).ShouldNotHaveAnyErrors();
        // Without an Address the nested validator reports nothing, so only the null AddressLine
        // fails.
        var lineOnly = Validator.TestValidate(new Person { Age = 1 });
        lineOnly.ShouldNotHaveErrorsFor(x => x.Address!);
        Assert.Throws<ValidationException>(() => lineOnly.ShouldHaveErrorsFor(x => x.Address!));

        var errors = Validator.Validate(Invalid).ToList();
        // ValidationException keeps the messages it is given as Errors, in the same order.
        Assert.Equal(errors, new ValidationException("Person is invalid", errors).Errors);
    }

    [Fact]
    public void TestValidationResult_matches_a_path_and_its_children_only()
    {
        // Age 1 passes, while the empty Address fails City and the null AddressLine fails, giving
        // two messages.
        var result = new TestValidationResult<Person>(Validator.Validate(new Person { Age = 1, Address = new Address() }));

        Assert.True(result.HasErrorFor("Address"));
        // Matching works on whole path segments: Addr is a text prefix of Address but not a path
        // of it.
        Assert.False(result.HasErrorFor("Addr"));
        Assert.Equal(["City is required"], result.MessageFor("Address"));
        Assert.Equal(["Address.City", "AddressLine"], result.AllMessages.Select(m => m.PropertyPath));
        Assert.False(result.IsValid);
        Assert.True(new TestValidationResult<Person>(Validator.Validate(new Person { Age = 1, AddressLine = "x" })).IsValid);

        new ValidationErrorAssertion<Person>(result, "Address").WithMessage("City is required");
        // xUnit's Assert.Throws matches the exact exception type, so these checks expect a plain
        // Exception.
        Assert.Throws<Exception>(() => new ValidationErrorAssertion<Person>(result, "Address").WithMessage("Line is required"));
        result.ShouldHaveErrorsFor(x => x.Address!.City);
        result.ShouldNotHaveErrorsFor(x => x.Age);
        Assert.Throws<Exception>(() => result.ShouldHaveErrorsFor(x => x.Name));
        Assert.Throws<Exception>(() => result.ShouldNotHaveErrorsFor(x => x.Address));
    }

    [Fact]
    public void Expression_helpers_read_path_field_name_and_owner()
    {
        var person = new Person { Address = new Address() };
        Expression<Func<Person, string?>> city = x => x.Address!.City;
        Expression<Func<Person, object>> boxed = x => x.Age;
        Expression<Func<Person, int>> computed = x => x.Age + 1;

        // The path joins every member access with dots; the field name is only the last member.
        Assert.Equal(("Address.City", "City"), (city.GetPropertyPath(), city.GetFieldName()));
        // The selector stops one member short and returns the field's owner, here the Address.
        Assert.Same(person.Address, city.CompileFieldModelSelector()(person));
        // The object-typed lambda wraps Age in a conversion node, which the helpers look through.
        Assert.Equal(("Age", "Age"), (boxed.GetPropertyPath(), boxed.GetFieldName()));
        // A computed body is not a member chain, so path and name are empty and the selector
        // returns the model itself.
        Assert.Equal(("", ""), (computed.GetPropertyPath(), computed.GetFieldName()));
        Assert.Same(person, computed.CompileFieldModelSelector()(person));
    }
}
