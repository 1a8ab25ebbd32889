/*
 * Fluent setup for a collection rule. Each method writes one setting onto the wrapped rule and
 * returns the same builder so calls can chain.
 */
namespace SELVILOR.Validation;

public sealed class CollectionRuleBuilder<T, TItem>(CollectionValidationRule<T, TItem> rule)
{
    public CollectionRuleBuilder<T, TItem> Condition(Func<TItem, bool> predicate)
    {
        // The predicate states when an item passes. It is stored negated, so ItemCondition yields
        // true for a failing item.
        rule.ItemCondition = item => !predicate(item);
        return this;
    }

    public CollectionRuleBuilder<T, TItem> When(Func<T, bool> predicate)
    {
        rule.RunCondition = predicate;
        return this;
    }

    public CollectionRuleBuilder<T, TItem> Unless(Func<T, bool> predicate)
    {
        // When and Unless both assign RunCondition, so whichever is called last replaces the
        // other.
        rule.RunCondition = obj => !predicate(obj);
        return this;
    }

    public CollectionRuleBuilder<T, TItem> OnFailure(Action<TItem, int, T> handler)
    {
        rule.OnFailure = handler;
        return this;
    }

    public CollectionRuleBuilder<T, TItem> WithMessage(string message)
    {
        rule.ErrorMessage = message;
        return this;
    }

    public CollectionRuleBuilder<T, TItem> SetValidator(IValidator<TItem> validator)
    {
        // This replaces any earlier Condition: a null item now fails. Non-null items go to the
        // nested validator with runOnFailure passed through.
        rule.ItemCondition = item => item == null;
        rule.Validator = (item, index, runOnFailure) => item != null ? validator.Validate(item, runOnFailure).ToArray() : [];
        return this;
    }
}
