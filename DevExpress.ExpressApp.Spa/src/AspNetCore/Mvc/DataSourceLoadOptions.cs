/*
 * Exposes DevExtreme's load options type in this namespace for binding, adding nothing.
 */
using DevExtreme.AspNet.Data;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Mvc {
    public class DataSourceLoadOptions : DataSourceLoadOptionsBase {
    }
}
