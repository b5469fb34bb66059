/*
 * Adds an extension that converts a DevExpress criteria operator into a LINQ Where clause on a
 * typed query.
 */
using System.Linq;
using DevExpress.Data.Linq;
using DevExpress.Data.Linq.Helpers;
using DevExpress.Data.Filtering;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    public static class IQueryableExtensions {
        public static IQueryable<T> AppendCriteria<T>(this IQueryable<T> queryable, CriteriaOperator criteria) {

            var converter = new CriteriaToExpressionConverter();
            // The as-cast yields null if AppendWhere does not return an IQueryable<T>.
            return CriteriaToQueryableExtender.AppendWhere(queryable, converter, criteria) as IQueryable<T>;
        }
    }
}
