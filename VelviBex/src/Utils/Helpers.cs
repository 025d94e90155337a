/*
 * Returns the name of the member accessed in a lambda, for example "Count" for () => Count.
 */
using System;
using System.Linq.Expressions;

namespace VelviBex.Utils
{
    public static class Helpers
    {
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            // A body that is not a member access makes the as-cast yield null, and reading Member
            // then throws.
            return (propertyExpression.Body as MemberExpression).Member.Name;
        }
    }
}
