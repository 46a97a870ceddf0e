// Stand-in for the framework the library is built on: its reflection helper.
using System;
using System.Linq.Expressions;

namespace FenviTec.Common.System.Reflection
{
    public static class ReflectionUtility
    {
        /// <summary>
        /// The name of the property that the expression reads, such as "PersonID" for i => i.PersonID.
        /// </summary>
        public static string GetPropertyName<T, TProp>(Expression<Func<T, TProp>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }
    }
}
