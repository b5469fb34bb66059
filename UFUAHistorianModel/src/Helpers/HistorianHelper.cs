using System;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Xpo.Metadata;
using XpoHelpers;

namespace UFUAHistorianModel.Helpers
{
    /// <summary>The row of a UFUAAuditDataLog that the loggers and the purge tool need.</summary>
    public class AuditDataLogInfo
    {
        public int Oid { get; set; }
        public string NodeId { get; set; }
    }

    /// <summary>A schema update that failed because the database did not answer in time.</summary>
    public class UpdateSchemaTimeoutException : Exception
    {
        public UpdateSchemaTimeoutException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Opens the historian's stores (an XPO connection string, optionally carrying the table name
    /// of a historian's data items) and keeps their schema.
    /// </summary>
    public static class HistorianHelper
    {
        private const string TableNamePart = "TableName";

        /// <summary>A data layer on the connection for T and the other persistent classes of its
        /// assembly; missing database and tables are created.</summary>
        public static IDataLayer CreateDataLayer<T>(string connection, int commandTimeout = 0)
        {
            return CreateSimpleDataLayer<T>(connection, AutoCreateOption.DatabaseAndSchema, commandTimeout);
        }

        public static IDataLayer CreateSimpleDataLayer<T>(string connection, AutoCreateOption autoCreateOption, int commandTimeout = 0)
        {
            var parser = new ConnectionStringParser(connection);
            parser.RemovePartByName(TableNamePart);
            // Seconds before a statement is given up; 0 keeps the provider's default.
            if (commandTimeout > 0 && XpoHelper.IsMySQlDataProvider(connection))
                parser.UpdatePartByName("Default Command Timeout", commandTimeout.ToString());
            var dictionary = new ReflectionDictionary();
            dictionary.GetDataStoreSchema(typeof(T).Assembly);
            return XpoDefault.GetDataLayer(parser.GetConnectionString(), dictionary, autoCreateOption);
        }

        /// <summary>Creates or extends the tables of T and the given classes; throws when the
        /// store cannot be reached (UpdateSchemaTimeoutException when it did not answer in time).
        /// A file store makes its tables when it is first written (opening a second store on the
        /// file would race the loggers' writes), so nothing is done there.</summary>
        public static void UpdateSchema<T>(string connection, params Type[] types)
        {
            if (XpoHelper.GetDataSourceFilePath(connection) != null)
                return;
            try
            {
                using (IDataLayer dataLayer = CreateDataLayer<T>(connection))
                using (var unitOfWork = new UnitOfWork(dataLayer))
                    unitOfWork.UpdateSchema(new[] { typeof(T) }.Concat(types).ToArray());
            }
            catch (Exception ex) when (IsTimeout(ex))
            {
                throw new UpdateSchemaTimeoutException(ex.Message, ex);
            }
        }

        public static bool TryUpdateSchema<T>(string connection, params Type[] types)
        {
            try
            {
                UpdateSchema<T>(connection, types);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when the session's store answers a read of T.</summary>
        public static bool TestConnection<T>(Session session)
        {
            try
            {
                new XPQuery<T>(session).Take(1).ToList();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The data log of a node; null when the node has none yet.</summary>
        public static AuditDataLogInfo GetAuditDataLogInfo(string nodeId, Session session)
        {
            return new XPQuery<UFUAAuditDataLog>(session).Where(l => l.NodeId == nodeId)
                .Select(l => new AuditDataLogInfo { Oid = l.Oid, NodeId = l.NodeId }).FirstOrDefault();
        }

        /// <summary>The Oid of a node's data log; when the node has none yet, one is made with
        /// these texts and the session committed to get its Oid.</summary>
        public static int GetOrCreateAuditDataLogOid(UnitOfWork session, string nodeId, string name, string historicalName, string description)
        {
            AuditDataLogInfo info = GetAuditDataLogInfo(nodeId, session);
            if (info != null)
                return info.Oid;
            var dataLog = new UFUAAuditDataLog(session) { NodeId = nodeId, Name = name, HistoricalName = historicalName, Description = description };
            session.CommitChanges();
            return dataLog.Oid;
        }

        /// <summary>The connection with the table that a historian's items of T go to.</summary>
        public static string SetTableName<T>(string connection, string tableName)
        {
            var parser = new ConnectionStringParser(connection);
            parser.UpdatePartByName(TableNamePart, tableName);
            return parser.GetConnectionString();
        }

        /// <summary>The table named with SetTableName; empty when the connection names none.</summary>
        public static string GetTableName<T>(string connection)
        {
            return new ConnectionStringParser(connection).GetPartByName(TableNamePart);
        }

        /// <summary>
        /// CFR 21 part 11 keeps recorded events unchanged: on a database server a trigger refuses
        /// every update of an audit log row (the purge still deletes expired rows). A file store
        /// cannot refuse, so nothing is done there.
        /// </summary>
        public static void ApplyCFR21Requirements(string connection, Session session)
        {
            if (!XpoHelper.IsMySQlDataProvider(connection))
                return;
            string table = session.GetClassInfo(typeof(UFUAAuditLogItem)).TableName;
            session.ExecuteNonQuery(string.Format("CREATE TRIGGER IF NOT EXISTS `cfr21_{0}_no_update` BEFORE UPDATE ON `{0}` FOR EACH ROW " +
                "SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'CFR 21 part 11: audit records cannot be changed'", table));
        }

        private static bool IsTimeout(Exception ex)
        {
            for (; ex != null; ex = ex.InnerException)
                if (ex is TimeoutException)
                    return true;
            return false;
        }
    }
}
