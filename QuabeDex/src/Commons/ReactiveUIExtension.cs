using System;
using System.Linq.Expressions;

namespace QuabeDex.Commons
{
    public static class ReactiveUIExtension
    {
        /// <summary>
        /// The name of the property an expression reads, e.g. "CreatedAt" for () => x.CreatedAt.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property) => ((MemberExpression)property.Body).Member.Name;
    }
}
