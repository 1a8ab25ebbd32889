/*
 * Drives the rule builders through Rules<Person> validators and checks the messages Validate
 * yields: their order, paths, field names, owning objects and texts. The helpers build a validator
 * with a single rule on Name or Age and report whether it produced any message, so each check's
 * bounds can be tested value by value. Later tests cover conditional rules, pre-validation and
 * failure hooks, nested validators and rules applied to each item of a collection.
 */
namespace SELVILOR.Validation.Tests;

public class ValidatorTests
{
    /// <summary>
    /// Reduces a validation run to its property paths, in the order they are yielded.
    /// </summary>
    private static string[] Paths<T>(IValidator<T> validator, T model) =>
        validator.Validate(model).Select(m => m.PropertyPath).ToArray();

    /// <summary>
    /// Builds a fresh validator with only the rule that check adds to Name, and reports whether a
    /// Person with that name yields any message.
    /// </summary>
    private static bool NameFails(Action<RuleBuilder<Person, string?>> check, string? name) =>
        new Rules<Person>(v => check(v.RuleFor(x => x.Name))).Validate(new Person { Name = name }).Any();

    private static bool AgeFails(Action<RuleBuilder<Person, int>> check, int age) =>
        new Rules<Person>(v => check(v.RuleFor(x => x.Age))).Validate(new Person { Age = age }).Any();

    [Fact]
    public void Property_rules_yield_one_message_per_failing_rule()
    {
        // City is empty, Ann is longer than one character and Email equals Name, so two of the
        // three rules fail.
        var person = new Person { Name = "Ann", Email = "Ann", Address = new Address { City = "" } };
        var messages = new Rules<Person>(v =>
        {
            v.RuleFor(x => x.Address!.City).NotEmpty().WithMessage("City is required");
            v.RuleFor(x => x.Name).Condition(name => name!.Length > 1).WithMessage("Name is too short");
            v.RuleFor(x => x.Email).Condition((email, p) => email != p.Name).WithMessage("Email equals name");
        }).Validate(person).ToList();

        // Messages arrive in the order the rules were declared: City first, then Email.
        Assert.Equal(2, messages.Count);
        Assert.Equal(("Address.City", "City", "City is required"),
            (messages[0].PropertyPath, messages[0].FieldName, messages[0].Message));
        // FieldModel is the object that owns the field: the Address for City, and the Person for
        // Email.
        Assert.Same(person.Address, messages[0].FieldModel);
        Assert.Equal(("Email", "Email equals name"), (messages[1].PropertyPath, messages[1].Message));
        Assert.Same(person, messages[1].FieldModel);
    }

    [Fact]
    public void NotEmpty_and_NotNull_tell_null_empty_and_blank_apart()
    {
        Assert.True(NameFails(r => r.NotEmpty(), null));
        Assert.True(NameFails(r => r.NotEmpty(), ""));
        // NotEmpty also fails on a string that holds only whitespace, while NotNull accepts an
        // empty string.
        Assert.True(NameFails(r => r.NotEmpty(), "  "));
        Assert.False(NameFails(r => r.NotEmpty(), "a"));
        Assert.True(NameFails(r => r.NotNull(), null));
        Assert.False(NameFails(r => r.NotNull(), ""));
    }

    [Fact]
    public void Length_checks_include_their_bound_and_pass_null()
    {
        Assert.False(NameFails(r => r.MaxLength(3), "abc"));
        Assert.True(NameFails(r => r.MaxLength(3), "abcd"));
        // Length checks pass a null value, even with a bound of 0.
        Assert.False(NameFails(r => r.MaxLength(0), null));
        Assert.False(NameFails(r => r.MinLength(2), "ab"));
        Assert.True(NameFails(r => r.MinLength(2), "a"));
        Assert.False(NameFails(r => r.MinLength(2), null));
    }

    [Fact]
    public void Comparison_and_equality_checks_hold_at_their_bounds()
    {
        // Strict comparisons fail at the bound itself, and the OrEqual forms pass there: 18 fails
        // GreaterThan(18) but passes GreaterThanOrEqual(18).
        Assert.True(AgeFails(r => r.GreaterThan(18), 18));
        Assert.False(AgeFails(r => r.GreaterThan(18), 19));
        Assert.False(AgeFails(r => r.GreaterThanOrEqual(18), 18));
        Assert.True(AgeFails(r => r.GreaterThanOrEqual(18), 17));
        Assert.True(AgeFails(r => r.LessThan(18), 18));
        Assert.False(AgeFails(r => r.LessThan(18), 17));
        Assert.False(AgeFails(r => r.LessThanOrEqual(18), 18));
        Assert.True(AgeFails(r => r.LessThanOrEqual(18), 19));
        Assert.False(AgeFails(r => r.Equal(18), 18));
        Assert.True(AgeFails(r => r.Equal(18), 19));
        Assert.True(AgeFails(r => r.NotEqual(18), 18));
        Assert.False(AgeFails(r => r.NotEqual(18), 19));
        // Equal(null) passes for a null value.
        Assert.False(NameFails(r => r.Equal(null), null));
    }

    [Fact]
    public void Matches_is_unanchored_and_EmailAddress_fails_null_and_display_names()
    {
        // The pattern is searched anywhere in the string unless it anchors itself; a null value
        // passes.
        Assert.False(NameFails(r => r.Matches(@"\d"), "a1"));
        Assert.True(NameFails(r => r.Matches(@"^\d+$"), "a1"));
        Assert.False(NameFails(r => r.Matches(@"\d"), null));
        Assert.False(NameFails(r => r.EmailAddress(), "ann@example.com"));
        Assert.True(NameFails(r => r.EmailAddress(), null));
        Assert.True(NameFails(r => r.EmailAddress(), "ann"));
        // EmailAddress fails on null, on a string without an @ and on the display-name form.
        Assert.True(NameFails(r => r.EmailAddress(), "Ann <ann@example.com>"));
    }

    [Fact]
    public void When_and_Unless_run_a_rule_only_as_their_predicate_allows()
    {
        var validator = new Rules<Person>(v =>
        {
            v.RuleFor(x => x.Name).NotEmpty().When(p => p.Age >= 18);
            v.RuleFor(x => x.Email).NotEmpty().Unless(p => p.Age >= 18);
        });

        // At age 18 the When rule runs and Name fails while the Unless rule is skipped; at 17 the
        // roles swap and only Email fails.
        Assert.Equal(["Name"], Paths(validator, new Person { Age = 18 }));
        Assert.Equal(["Email"], Paths(validator, new Person { Age = 17 }));
    }

    [Fact]
    public void OnFailure_runs_after_OnPreValidate_for_failing_rules_unless_turned_off()
    {
        var failures = 0;
        var validator = new Rules<Person>(v =>
        {
            // The pre-validate hook fills Name before the rules run, so NotNull passes and its
            // OnFailure never fires; only Age 0 fails and counts once.
            v.OnPreValidate(p => p.Name ??= "Ann");
            v.RuleFor(x => x.Name).NotNull().OnFailure(_ => failures++);
            v.RuleFor(x => x.Age).GreaterThan(0).OnFailure(_ => failures++);
        });

        Assert.Equal(["Age"], Paths(validator, new Person()));
        Assert.Equal(1, failures);
        // With runOnFailure false the rule still reports its message, but the hook is not called,
        // so the count stays at 1.
        Assert.Single(validator.Validate(new Person(), runOnFailure: false));
        Assert.Equal(1, failures);
    }

    [Fact]
    public void SetValidator_nests_paths_passes_null_and_adds_own_message_only_with_WithMessage()
    {
        var person = new Person { Address = new Address() };
        var plain = new Rules<Person>(v => v.RuleFor(x => x.Address!).SetValidator(new AddressValidator()));
        var withMessage = new Rules<Person>(v =>
            v.RuleFor(x => x.Address!).SetValidator(new AddressValidator()).WithMessage("Address is invalid"));

        var nested = Assert.Single(plain.Validate(person));
        Assert.Equal(("Address.City", "City is required"), (nested.PropertyPath, nested.Message));
        Assert.Same(person.Address, nested.FieldModel);
        // With WithMessage the nested message comes first and one extra message follows at the
        // Address path; without it only the nested message appears.
        Assert.Equal(["Address.City", "Address"], Paths(withMessage, person));
        // A null Address yields nothing, and a valid Address adds no extra message either.
        Assert.Empty(withMessage.Validate(new Person()));
        Assert.Empty(withMessage.Validate(new Person { Address = new Address { City = "Oslo" } }));
    }

    [Fact]
    public void RuleForEach_reports_failing_items_by_index_after_property_rules()
    {
        var seen = new List<(Address, int, Person)>();
        var person = new Person { Addresses = [new Address { City = "Oslo" }, new Address()] };
        var validator = new Rules<Person>(v =>
        {
            // The condition is checked for each item, and OnFailure receives the failing item, its
            // index and the whole model.
            v.RuleForEach("Addresses", x => x.Addresses).Condition(a => a.City is not null)
                .WithMessage("City missing").OnFailure((item, index, model) => seen.Add((item, index, model)));
            v.RuleFor(x => x.Name).NotNull();
        });

        var messages = validator.Validate(person).ToList();
        // Name is declared after the collection rule but is reported first, so item messages
        // follow the property messages.
        Assert.Equal(["Name", "Addresses[1]"], messages.Select(m => m.PropertyPath));
        Assert.Equal("City missing", messages[1].Message);
        Assert.Equal([(person.Addresses[1], 1, person)], seen);
        // Both messages are still yielded, but seen keeps its single entry because the hook is not
        // called.
        Assert.Equal(2, validator.Validate(person, runOnFailure: false).Count());
        Assert.Single(seen);
    }

    [Fact]
    public void RuleForEach_SetValidator_fails_null_items_and_nests_item_messages()
    {
        // The null item fails at its index path with the WithMessage text, and the empty item's
        // City message is nested under its index; the valid Oslo item adds nothing.
        var person = new Person { Addresses = [null!, new Address { City = "Oslo" }, new Address()] };
        var validator = new Rules<Person>(v => v.RuleForEach("Addresses", x => x.Addresses)
            .SetValidator(new AddressValidator()).WithMessage("Address missing"));

        Assert.Equal([("Addresses[0]", "Address missing"), ("Addresses[2].City", "City is required")],
            validator.Validate(person).Select(m => (m.PropertyPath, m.Message)));
    }

    [Fact]
    public void RuleForEach_When_and_Unless_skip_the_whole_collection()
    {
        var person = new Person { Addresses = [new Address()] };
        var when = new Rules<Person>(v => v.RuleForEach("Addresses", x => x.Addresses)
            .SetValidator(new AddressValidator()).When(p => p.Age >= 18));
        var unless = new Rules<Person>(v => v.RuleForEach("Addresses", x => x.Addresses)
            .SetValidator(new AddressValidator()).Unless(p => p.Age >= 18));

        // When and Unless gate the whole collection: at age 0 the When rule yields nothing, and
        // setting Age to 18 swaps which validator reports.
        Assert.Empty(when.Validate(person));
        Assert.Single(unless.Validate(person));
        person.Age = 18;
        Assert.Single(when.Validate(person));
        Assert.Empty(unless.Validate(person));
    }
}
