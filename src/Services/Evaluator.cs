using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Mobile.Core.Services
{
    public class EvaluationNominator : ExpressionVisitor
    {
        private System.Func<Expression, bool> predicate;

        private bool cannotBeEvaluated;

        private HashSet<Expression> candidates;

        internal EvaluationNominator(Func<Expression, bool> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));
            this.predicate = predicate;
        }

        public HashSet<Expression> Nominate(Expression expression)
        {
            candidates = new HashSet<Expression>();
            Visit(expression);
            return candidates;
        }

        public override Expression Visit(Expression expression)
        {
            if (expression == null) return null;

            var saveCannotBeEvaluated = cannotBeEvaluated;
            cannotBeEvaluated = false;

            base.Visit(expression);

            // If any subexpression cannot be evaluated, then this subexpression cannot be evaluated.
            // If this subexpression cannot be evaluated, then no descendent can be either.
            if (!cannotBeEvaluated)
            {
                if (predicate(expression))
                {
                    candidates.Add(expression);
                }
                else
                {
                    cannotBeEvaluated = true;
                }
            }

            cannotBeEvaluated |= saveCannotBeEvaluated;
            return expression;
        }
    }

    /// <summary>
    /// Performs evaluation & replacement of independent sub-trees
    /// </summary>
    public static class ExpressionEvaluator
    {
        /// <summary>
        /// Evaluates & replaces sub-trees when first candidate is reached (top-down)
        /// </summary>
#if !WINDOWS_PHONE
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not about maintainability in this case.")]
#endif
        public static Expression Evaluate(Expression expression, Func<Expression, bool> predicate)
        {
            return new SubtreeEvaluator(new EvaluationNominator(predicate).Nominate(expression)).Visit(expression);
        }

        public static Expression Evaluate(Expression expression)
        {
            return Evaluate(expression, e => e.NodeType != ExpressionType.Parameter);
        }

        private class SubtreeEvaluator : ExpressionVisitor
        {
            private HashSet<Expression> candidate;

            internal SubtreeEvaluator(HashSet<Expression> candidate)
            {
                this.candidate = candidate;
            }

            public override Expression Visit(Expression expression)
            {
                if (expression == null) return null;
                if (candidate.Contains(expression))
                    return EvaluateCandidate(expression);
                return base.Visit(expression);
            }

            private Expression EvaluateCandidate(Expression expression)
            {
                if (expression.NodeType == ExpressionType.Constant)
                    return expression;
                var lambda = Expression.Lambda(expression);
                var result = lambda.Compile().DynamicInvoke(null);
                return Expression.Constant(result, expression.Type);
            }
        }
    }
}
