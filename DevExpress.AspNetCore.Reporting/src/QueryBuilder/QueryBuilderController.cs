/*
 * Serves the query builder's endpoints under the fixed route "DXXQB" and passes the injected
 * IQueryBuilderMvcControllerService to the shared base controller.
 */
using DevExpress.AspNetCore.Reporting.Native;
using DevExpress.AspNetCore.Reporting.QueryBuilder.Native.Services;
using Microsoft.AspNetCore.Mvc;

namespace DevExpress.AspNetCore.Reporting.QueryBuilder
{
    [Route(DefaultUri)]
    public class QueryBuilderController : DevExpress.AspNetCore.Reporting.Native.ControllerBase
    {
        public const string DefaultUri = "DXXQB";

        public QueryBuilderController(IQueryBuilderMvcControllerService controllerService)
            : base(controllerService)
        {
        }
    }
}
