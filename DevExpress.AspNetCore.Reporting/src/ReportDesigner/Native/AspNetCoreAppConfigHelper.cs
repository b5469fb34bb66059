/*
 * Provides static helpers that turn connection-string entries into named SQL data connections and
 * that load connection parameters by name.
 */
using System.Collections.Generic;
using DevExpress.Data.Entity;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Native;
using DevExpress.DataAccess.Native.Sql;
using DevExpress.DataAccess.Sql;

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native {
    class AspNetCoreAppConfigHelper {
        /// <summary>
        /// Republishes AppConfigHelper.GetConnections through a static method that the outer helper
        /// can call.
        /// </summary>
        class InnerAppConfigHelper : AppConfigHelper {
            public static Dictionary<string, SqlDataConnection> GetSqlDataConnections(IConnectionStringInfo[] connectionStringInfos) {
                return GetConnections(connectionStringInfos);
            }
        }
        internal static Dictionary<string, SqlDataConnection> GetSqlDataConnections(IConnectionStringInfo[] connectionStringInfos) {
            return InnerAppConfigHelper.GetSqlDataConnections(connectionStringInfos);
        }
        internal static DataConnectionParametersBase LoadConnectionParameters(string name, IConnectionStringsProvider connectionStringsProvider) {
            // A null provider falls back to whatever
            // RuntimeConnectionStringsProvider.CreateDefault currently returns, which
            // AspNetCoreRuntimeConnectionStringsProvider.StaticInitialize can replace.
            IConnectionStringsProvider provider = connectionStringsProvider ?? RuntimeConnectionStringsProvider.CreateDefault();
            var connectionString = provider.GetConnectionString(name);
            // An unknown name yields null without a parse attempt; otherwise the string is parsed
            // into connection parameters.
            return connectionString != null ? ConnectionStringParser.Parse(connectionString) : null;
        }
    }
}
