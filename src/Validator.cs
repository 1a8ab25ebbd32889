/*
 * Base validator that gathers property rules and collection rules through fluent builders, then
 * evaluates them lazily. Validate runs the pre-validate hook, then property rules in the order
 * they were registered, then every collection rule. A property rule yields only when its Condition
 * returns true, which marks a failure.
 */
using System.Linq.Expressions;

namespace SELVILOR.Validation;

public abstract class Validator<T> : IValidator<T>
{
    private readonly List<ValidationRule<T>> _rules = [];
    private readonly List<ICollectionValidationRule<T>> _collectionRules = [];
    private Action<T>? _preValidate;

    public Validator<T> OnPreValidate(Action<T> action)
    {
        // Only one hook is kept; a later call replaces the earlier one.
        _preValidate = action;
        return this;
    }

    public RuleBuilder<T, TProp> RuleFor<TProp>(Expression<Func<T, TProp>> selector)
    {
        // The path and field name come from the expression once, at registration, not on every
        // validation.
        var path = ExpressionExtensions.GetPropertyPath(selector);
        var compiled = selector.Compile(true);
        var rule = new ValidationRule<T>
        {
            PropertyPath = path,
            PropertySelector = model => compiled(model)!,
            FieldModelSelector = ExpressionExtensions.CompileFieldModelSelector(selector),
            FieldName = ExpressionExtensions.GetFieldName(selector)
        };

        _rules.Add(rule);

        // The builder holds the same rule instance, so later configuration changes the registered
        // rule.
        return new RuleBuilder<T, TProp>(rule, compiled);
    }

    public CollectionRuleBuilder<T, TItem> RuleForEach<TItem>(
        string collectionPath,
        Func<T, IEnumerable<TItem>> collectionSelector)
    {
        var rule = new CollectionValidationRule<T, TItem>
        {
            CollectionPath = collectionPath,
            CollectionSelector = collectionSelector
        };

        _collectionRules.Add(rule);

        return new CollectionRuleBuilder<T, TItem>(rule);
    }

    public virtual IEnumerable<ValidationMessage> Validate(T model, bool runOnFailure = true)
    {
        // Because Validate is an iterator, the hook runs when enumeration starts, once for each
        // enumeration.
        _preValidate?.Invoke(model);

        foreach (var ruleEntry in _rules)
        {
            if (ruleEntry.RunCondition is not null && !ruleEntry.RunCondition(model))
            {
                continue;
            }

            // A rule with no Condition never produces a message.
            if (ruleEntry.Condition is null || !ruleEntry.Condition(model))
            {
                continue;
            }

            if (runOnFailure)
            {
                ruleEntry.OnFailure?.Invoke(model);
            }

            if (ruleEntry.SubMessages.Any())
            {
                foreach (var subMessage in ruleEntry.SubMessages)
                {
                    yield return subMessage with
                    {
                        PropertyPath = $"{ruleEntry.PropertyPath}.{subMessage.PropertyPath}"
                    };
                }

                // With sub-messages and no error text, only the sub-messages are reported for this
                // rule.
                if (string.IsNullOrEmpty(ruleEntry.ErrorMessage))
                {
                    continue;
                }
            }

            yield return new ValidationMessage
            {
                PropertyPath = ruleEntry.PropertyPath,
                FieldModel = ruleEntry.FieldModelSelector(model),
                FieldName = ruleEntry.FieldName ?? ruleEntry.PropertyPath,
                Message = ruleEntry.ErrorMessage
            };
        }

        // Collection messages come after all property-rule messages and get the same runOnFailure
        // flag.
        foreach (var message in _collectionRules.SelectMany(collectionRule => collectionRule.Validate(model, runOnFailure)))
        {
            yield return message;
        }
    }
}
