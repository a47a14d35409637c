using System;
using System.Linq.Expressions;

namespace UniMvvm.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The member name of () => Prop, also when the body is boxed to object.
        /// </summary>
        public static string GetPropertyName<T>(this Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return (body as MemberExpression)?.Member.Name
                   ?? throw new ArgumentException("Not a property expression", nameof(property));
        }
    }
}
