// Stand-in for Caliburn.Micro 3 (core): ExpressionExtensions.GetMemberInfo, the member a property lambda names.
using System.Linq.Expressions;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The member of the lambda's body, looking through a conversion (() => Prop, x => (object)x.Prop).
        /// </summary>
        public static MemberInfo GetMemberInfo(this Expression expression)
        {
            var body = expression is LambdaExpression lambda ? lambda.Body : expression;
            if (body is UnaryExpression unary) body = unary.Operand;
            return ((MemberExpression)body).Member;
        }
    }
}
