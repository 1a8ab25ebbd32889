/*
 * Builds an order whose customer, email, address and order lines hold invalid values, runs
 * OrderValidator on it and prints each message as its property path and text. OrderValidator
 * checks its own fields and passes the shipping address and each order line to AddressValidator
 * and OrderLineValidator, so their messages come out with nested paths.
 */
using SELVILOR.Validation;

var order = new Order(
    "",
    "not-an-email",
    new Address("Main Street 1", ""),
    [new OrderLine("A-1", 2), new OrderLine("B-2", 0), new OrderLine("", 1)]);

// Validate yields one message per failing rule, so a valid order would print nothing.
foreach (var message in new OrderValidator().Validate(order))
{
    Console.WriteLine($"{message.PropertyPath}: {message.Message}");
}

public record Address(string Street, string City);

public record OrderLine(string Sku, int Quantity);

public record Order(string Customer, string Email, Address ShippingAddress, List<OrderLine> Lines);

public class AddressValidator : Validator<Address>
{
    public AddressValidator()
    {
        RuleFor(x => x.Street).NotEmpty().WithMessage("Street is required.");
        RuleFor(x => x.City).NotEmpty().WithMessage("City is required.");
    }
}

public class OrderLineValidator : Validator<OrderLine>
{
    public OrderLineValidator()
    {
        RuleFor(x => x.Sku).NotEmpty().WithMessage("SKU is required.");
        RuleFor(x => x.Quantity).GreaterThan(0).WithMessage("Quantity must be positive.");
    }
}

public class OrderValidator : Validator<Order>
{
    public OrderValidator()
    {
        RuleFor(x => x.Customer).NotEmpty().WithMessage("Customer is required.");
        RuleFor(x => x.Email).EmailAddress().WithMessage("Email is not valid.");
        // Messages from the nested validator carry paths under ShippingAddress, so the empty City
        // is reported as ShippingAddress.City.
        RuleFor(x => x.ShippingAddress).SetValidator(new AddressValidator());
        // The string names the collection and starts each item's path: the second line, B-2 with
        // quantity 0, fails GreaterThan(0) and is reported under Lines[1].Quantity.
        RuleForEach("Lines", x => x.Lines).SetValidator(new OrderLineValidator());
    }
}
