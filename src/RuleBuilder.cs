using System.Net.Mail;
using System.Text.RegularExpressions;

namespace SELVILOR.Validation;

/// <summary>
/// Fluent builder for one property rule. Condition, SetValidator and every built-in check overwrite
/// the rule's single Condition, so only the last of them chained takes effect.
/// </summary>
public sealed class RuleBuilder<T, TProp>
{
    private readonly ValidationRule<T> _rule;
    private readonly Func<T, TProp> _propertyFunc;

    public RuleBuilder(ValidationRule<T> rule, Func<T, TProp> propertyFunc)
    {
        _rule = rule;
        _propertyFunc = propertyFunc;
    }

    public RuleBuilder<T, TProp> Condition(
        Func<TProp, bool> predicate)
    {
        // Predicates here describe a passing value; the rule stores the negation because its
        // Condition returns true on failure.
        _rule.Condition = model => !predicate(_propertyFunc(model));
        return this;
    }

    public RuleBuilder<T, TProp> Condition(
        Func<TProp, T, bool> predicate)
    {
        // This overload also hands in the whole model, for checks that compare the property with
        // other fields.
        _rule.Condition = model => !predicate(_propertyFunc(model), model);
        return this;
    }

    public RuleBuilder<T, TProp> When(Func<T, bool> predicate)
    {
        // When and Unless share RunCondition, so whichever is called last replaces the other.
        _rule.RunCondition = predicate;
        return this;
    }

    public RuleBuilder<T, TProp> Unless(Func<T, bool> predicate)
    {
        _rule.RunCondition = obj => !predicate(obj);
        return this;
    }

    public RuleBuilder<T, TProp> OnFailure(Action<T> handler)
    {
        _rule.OnFailure = handler;
        return this;
    }

    public RuleBuilder<T, TProp> WithMessage(string message)
    {
        _rule.ErrorMessage = message;
        return this;
    }

    public RuleBuilder<T, TProp> SetValidator(IValidator<TProp> validator)
    {
        // A null property passes here; only a non-null value is run through the nested validator.
        _rule.Condition = model =>
        {
            var value = _propertyFunc(model);
            if (value is null)
            {
                return false;
            }

            var messages = validator.Validate(value, true).ToArray();
            // Nested messages are kept on the rule as a side effect of evaluating the condition,
            // so they reflect the most recent model checked.
            _rule.SubMessages = messages;
            // The rule fails when the nested validator reported at least one message.
            return messages.Length > 0;
        };
        return this;
    }

    #region Built-in validators

    /// <summary>
    /// Validation passes when the value is not null and, for non-null strings, not empty or whitespace.
    /// </summary>
    public RuleBuilder<T, TProp> NotEmpty()
    {
        return Condition(value =>
        {
            if (value is null)
            {
                return false;
            }

            // Non-string values only need to be non-null; a string of spaces fails like an empty
            // one.
            return value is not string s || !string.IsNullOrWhiteSpace(s);
        });
    }

    /// <summary>
    /// Validation passes when the value is not <see langword="null"/>.
    /// </summary>
    public RuleBuilder<T, TProp> NotNull()
    {
        return Condition(value => value is not null);
    }

    /// <summary>
    /// Validation passes when the value is null or its string length does not exceed <paramref name="maxLength"/>.
    /// </summary>
    public RuleBuilder<T, TProp> MaxLength(int maxLength)
    {
        return Condition(value =>
        {
            if (value is null)
            {
                return true;
            }

            // Length is only checked for strings; any other non-null type passes.
            return value is not string s || s.Length <= maxLength;
        });
    }

    /// <summary>
    /// Validation passes when the value is null or its string length is at least <paramref name="minLength"/>.
    /// </summary>
    public RuleBuilder<T, TProp> MinLength(int minLength)
    {
        return Condition(value =>
        {
            if (value is null)
            {
                return true;
            }

            return value is not string s || s.Length >= minLength;
        });
    }

    /// <summary>
    /// Validation passes when the value is null or greater than <paramref name="minValue"/>.
    /// </summary>
    public RuleBuilder<T, TProp> GreaterThan(TProp minValue)
    {
        return Condition(value =>
        {
            if (value is null)
            {
                return true;
            }

            // Values that do not implement IComparable pass rather than fail, as does a bound that
            // is not comparable.
            return value is not IComparable comparable
                   || minValue is not IComparable minComparable
                   || comparable.CompareTo(minComparable) > 0;
        });
    }

    /// <summary>
    /// Validation passes when the value is null or greater than or equal to <paramref name="minValue"/>.
    /// </summary>
    public RuleBuilder<T, TProp> GreaterThanOrEqual(TProp minValue)
    {
        return Condition(value =>
        {
            if (value is null)
            {
                return true;
            }

            return value is not IComparable comparable
                   || minValue is not IComparable minComparable
                   || comparable.CompareTo(minComparable) >= 0;
        });
    }

    /// <summary>
    /// Validation passes when the value is null or less than <paramref name="maxValue"/>.
    /// </summary>
    public RuleBuilder<T, TProp> LessThan(TProp maxValue)
    {
        return Condition(value =>
        {
            if (value is null)
            {
                return true;
            }

            return value is not IComparable comparable
                   || maxValue is not IComparable maxComparable
                   || comparable.CompareTo(maxComparable) < 0;
        });
    }

    /// <summary>
    /// Validation passes when the value is null or less than or equal to <paramref name="maxValue"/>.
    /// </summary>
    public RuleBuilder<T, TProp> LessThanOrEqual(TProp maxValue)
    {
        return Condition(value =>
        {
            if (value is null)
            {
                return true;
            }

            return value is not IComparable comparable
                   || maxValue is not IComparable maxComparable
                   || comparable.CompareTo(maxComparable) <= 0;
        });
    }

    /// <summary>
    /// Validation passes when the value equals <paramref name="expectedValue"/> (null values are treated as equal to null expectations).
    /// </summary>
    public RuleBuilder<T, TProp> Equal(TProp expectedValue)
    {
        // EqualityComparer.Default uses IEquatable<TProp> when available and treats two nulls as
        // equal.
        return Condition(value => EqualityComparer<TProp>.Default.Equals(value, expectedValue));
    }

    /// <summary>
    /// Validation passes when the value does not equal <paramref name="unexpectedValue"/>.
    /// </summary>
    public RuleBuilder<T, TProp> NotEqual(TProp unexpectedValue)
    {
        return Condition(value => !EqualityComparer<TProp>.Default.Equals(value, unexpectedValue));
    }

    /// <summary>
    /// Validation passes when the value is null or matches the specified regular expression pattern.
    /// </summary>
    public RuleBuilder<T, TProp> Matches(string pattern)
    {
        return Condition(value =>
        {
            if (value is null)
            {
                return true;
            }

            // The pattern is not anchored, so "a1" matches "\d"; wrap it in ^ and $ to require a
            // full match.
            return value is not string str || Regex.IsMatch(str, pattern);
        });
    }

    /// <summary>
    /// Validation passes when the value is a string in a conventional email address format.
    /// </summary>
    public RuleBuilder<T, TProp> EmailAddress()
    {
        // Unlike the other format checks, a null value fails here, and so does any non-string
        // value.
        return Condition(value =>
        {
            if (value is null)
            {
                return false;
            }

            return value is string str && IsValidEmail(str);
        });
    }

    private static bool IsValidEmail(string email)
    {
        try
        {
            var addr = new MailAddress(email);
            return addr.Address == email;
        }
        catch
        {
            // MailAddress throws on malformed input; any exception counts as an invalid address.
            return false;
        }
    }

    #endregion
}
