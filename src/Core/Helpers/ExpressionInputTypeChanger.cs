/*
 * Rewrites a lambda over one input type into the same body over another input type, such as a
 * filter written on a common interface into one on the storage DTO that implements it.
 */
using System;
using System.Linq.Expressions;

namespace PribeRix.Core.Helpers
{
    public static class ExpressionInputTypeChanger
    {
        public static Expression<Func<TOutput, TResult>> ChangeInputType<TInput, TOutput, TResult>(Expression<Func<TInput, TResult>> expression)
        {
            var input = expression.Parameters[0];
            var output = Expression.Parameter(typeof(TOutput), input.Name);
            var body = new ParameterReplacer(input, output).Visit(expression.Body);
            return Expression.Lambda<Func<TOutput, TResult>>(body, output);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == _from ? _to : base.VisitParameter(node);
            }
        }
    }
}
