/*
 * Holds the models and validators the tests share: Person holds the fields the rules target,
 * including a nested Address and a list of them.
 */
namespace SELVILOR.Validation.Tests;

public class Address
{
    public string? City { get; set; }
}

public class Person
{
    public string? Name { get; set; }
    public int Age { get; set; }
    public string? Email { get; set; }
    public Address? Address { get; set; }
    public string? AddressLine { get; set; }
    public List<Address> Addresses { get; set; } = [];
}

/// <summary>A validator whose rules are declared by the test that creates it.</summary>
public sealed class Rules<T> : Validator<T>
{
    /// <summary>
    /// The callback runs in the constructor, so every rule exists before the validator is used.
    /// </summary>
    public Rules(Action<Rules<T>> define) => define(this);
}

public sealed class AddressValidator : Validator<Address>
{
    public AddressValidator()
    {
        RuleFor(x => x.City).NotEmpty().WithMessage("City is required");
    }
}
