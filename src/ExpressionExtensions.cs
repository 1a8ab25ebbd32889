/*
 * Turns member-access lambdas into dotted property paths, bare member names and compiled selectors
 * for the object that owns the member. Convert nodes, such as boxing a value to object, are
 * stripped first, so x => x.Age still reads as a member access.
 */
using System.Linq.Expressions;

namespace SELVILOR.Validation;

public static class ExpressionExtensions
{
    public static string GetPropertyPath<T, TProp>(this Expression<Func<T, TProp>> expression)
    {
        var stack = new Stack<string>();
        var current = UnwrapConvert(expression.Body);
        // The walk runs from the outermost member inward, so the stack restores source order. For
        // x => x.Address.City it pushes City, then Address, and the join gives "Address.City". A
        // body that is not a member access gives "".
        while (current is MemberExpression me)
        {
            stack.Push(me.Member.Name);
            current = me.Expression;
        }
        return string.Join(".", stack);
    }

    public static string GetPropertyPath<T>(this Expression<Func<T, object>> expression)
    {
        var stack = new Stack<string>();
        var current = UnwrapConvert(expression.Body);
        while (current is MemberExpression me)
        {
            stack.Push(me.Member.Name);
            current = me.Expression;
        }
        return string.Join(".", stack);
    }

    public static string? GetFieldName<T, TProp>(
        this Expression<Func<T, TProp>> expression)
    {
        var member = GetMemberExpression(expression.Body);
        // Only the last name is kept, "City" for x.Address.City. A body that is not a member
        // access falls through to the path walk, which yields "".
        return member?.Member.Name ?? expression.GetPropertyPath();
    }

    public static Func<T, object?> CompileFieldModelSelector<T, TProp>(
        this Expression<Func<T, TProp>> expression)
    {
        var member = GetMemberExpression(expression.Body);

        // A body that is not a member access, or a static member with no instance, selects the
        // model itself.
        if (member?.Expression is null)
        {
            return static (T model) => model;
        }

        // For x.Address.City the lambda returns x.Address boxed to object. It reuses the original
        // parameters so the new body binds to them.
        var convert = Expression.Convert(member.Expression, typeof(object));
        var lambda = Expression.Lambda<Func<T, object?>>(
            convert, expression.Parameters);

        return lambda.Compile(true);
    }

    private static MemberExpression? GetMemberExpression(Expression expression)
    {
        return UnwrapConvert(expression) as MemberExpression;
    }

    private static Expression UnwrapConvert(Expression expression)
    {
        while (expression is UnaryExpression
               {
                   NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked
               } unary)
        {
            expression = unary.Operand;
        }
        return expression;
    }
}
