/*
 * Runs per-item checks over a collection taken from the model and yields messages whose paths
 * carry the collection path and item index. The selector's result is materialized once per run.
 * For each item, a true ItemCondition marks a failure: the failure callback fires and messages are
 * yielded. Then the optional Validator runs, and its messages are re-prefixed.
 */
namespace SELVILOR.Validation;

public sealed record CollectionValidationRule<T, TItem> : ICollectionValidationRule<T>
{
    public required string CollectionPath { get; init; }

    public required Func<T, IEnumerable<TItem>> CollectionSelector { get; init; }

    public Func<TItem, int, bool, IEnumerable<ValidationMessage>>? Validator { get; set; }

    public Func<TItem, bool>? ItemCondition { get; set; }

    public IEnumerable<ValidationMessage> SubMessages { get; set; } = [];

    public Func<T, bool>? RunCondition { get; set; }

    public string? ErrorMessage { get; set; }

    public Action<TItem, int, T>? OnFailure { get; set; }

    public IEnumerable<ValidationMessage> Validate(T model, bool runOnFailure = true)
    {
        // This is an iterator, so the condition is checked only when enumeration starts; if it is
        // false, nothing is yielded.
        if (RunCondition is not null && !RunCondition(model))
        {
            yield break;
        }

        // Copying to a list calls the selector once and fixes each item's index for the whole
        // loop.
        var items = CollectionSelector(model).ToList();

        for (var index = 0; index < items.Count; index++)
        {
            var item = items[index];

            // A true result means the item fails, not that it passes.
            if (ItemCondition is not null && ItemCondition(item))
            {
                if (runOnFailure)
                {
                    OnFailure?.Invoke(item, index, model);
                }

                if (SubMessages.Any())
                {
                    foreach (var subMessage in SubMessages)
                    {
                        // A sub-message path "Qty" at index 1 of "Lines" becomes "Lines[1].Qty".
                        yield return subMessage with
                        {
                            PropertyPath = $"{CollectionPath}[{index}].{subMessage.PropertyPath}"
                        };
                    }
                }

                // The item-level message is yielded even when ErrorMessage is null, after any
                // sub-messages.
                yield return new ValidationMessage
                {
                    PropertyPath = $"{CollectionPath}[{index}]",
                    FieldModel = model,
                    FieldName = $"{CollectionPath}[{index}]",
                    Message = ErrorMessage
                };
            }

            // Runs for every item, whatever ItemCondition returned.
            if (Validator is not null)
            {
                var messages = Validator(item, index, runOnFailure);

                foreach (var msg in messages)
                {
                    yield return msg with
                    {
                        PropertyPath = $"{CollectionPath}[{index}].{msg.PropertyPath}"
                    };
                }
            }
        }
    }
}
