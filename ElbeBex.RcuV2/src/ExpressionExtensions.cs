/*
 * Turns a member-access expression into a dotted member path. The expression may be wrapped in a
 * conversion or in a lambda. GetPropertyFullName strips those wrappers and hands the member access
 * to GetPropertyName, which recurses inward through nested member accesses and prepends each
 * member name.
 */
using System;
using System.Linq.Expressions;

namespace ElbeBex.RcuV2
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Get property "path" for Expression.
        /// Example:
        /// {
        ///     path.              |   result
        ///     --------------------------------------
        ///     invalidPath        |   invalidPath
        ///     user               |   user
        ///     config.address1    |   config.address1
        /// }
        /// where user and config - properties OF OBJECT
        /// </summary>
        internal static string GetPropertyFullName(this Expression propertyExpression)
        {
            if (propertyExpression is MemberExpression)
                return GetPropertyName(propertyExpression as MemberExpression);
            if (propertyExpression is UnaryExpression)
                return GetPropertyName((propertyExpression as UnaryExpression).Operand as MemberExpression);
            if (propertyExpression is LambdaExpression)
                return GetPropertyFullName((propertyExpression as LambdaExpression).Body);
            // Any other node kind, such as a method call or a constant on its own, ends here with
            // ApplicationException.
            throw new ApplicationException(string.Format("Expression: {0} is not MemberExpression", propertyExpression));
        }

        private static string GetPropertyName(MemberExpression me)
        {
            var result = me.Member.Name;
            // Recursion stops when the owner is the lambda parameter, an "as" cast or a constant.
            // For x => x.config.address1, address1's owner is config, whose owner is the parameter
            // x, so the result is "config.address1".
            if (me.Expression.NodeType != ExpressionType.Parameter &&
                me.Expression.NodeType != ExpressionType.TypeAs &&
                me.Expression.NodeType != ExpressionType.Constant)
            {
                result = GetPropertyName((me.Expression as MemberExpression)) + "." + result;
            }
            return result;
        }
    }
}
