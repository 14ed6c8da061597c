using System.Collections.Generic;
using NHibernate.Criterion;

namespace Infra.Persistence.Criterions
{
    /// <summary>
    /// Builds an IN criterion from lists of any size by splitting them into OR-joined IN clauses of
    /// at most 999 values each.
    /// </summary>
    public static class SplitHibernateIn
    {
        private static int PARAMETER_LIMIT = 999;

        public static AbstractCriterion CrieCriterioIn<T>(string propertyName,
            List<T> values)
        {
            AbstractCriterion criterion = null;
            values = new List<T>(values);

            var lenValues = values.Count;

            for (var start = 0; start < lenValues; start += PARAMETER_LIMIT)
            {
                List<T> tempValues = new List<T>();
                
                // Always takes the head of a copy of the list and then removes it, so the caller's
                // list is left as it was: 2500 values give IN clauses of 999, 999 and 502.
                if (lenValues > start + PARAMETER_LIMIT)
                {
                    tempValues = values.GetRange(0, PARAMETER_LIMIT);
                    values.RemoveRange(0, PARAMETER_LIMIT);
                }
                else
                {
                    tempValues = values;
                }

                if (criterion != null)
                    criterion = Restrictions.Or(criterion, Restrictions.In(propertyName, tempValues));
                else
                    criterion = Restrictions.In(propertyName, tempValues);
            }

            // An empty list returns null rather than a criterion.
            return criterion;
        }
    }
}
