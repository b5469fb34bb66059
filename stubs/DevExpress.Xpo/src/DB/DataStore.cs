// Stand-in for DevExpress XPO: the data store contract that sessions write through, the
// AutoCreateOption rules, and the store exceptions that callers catch.
using System;
using System.Collections.Generic;
using System.Data;
using DevExpress.Xpo.DB.Exceptions;

namespace DevExpress.Xpo.DB
{
    public enum AutoCreateOption
    {
        /// <summary>Missing databases, tables and columns are created.</summary>
        DatabaseAndSchema,
        /// <summary>Missing tables and columns are created, a missing database is an error.</summary>
        SchemaOnly,
        /// <summary>A missing database is created, a missing table or column is an error.</summary>
        DatabaseOnly,
        /// <summary>Nothing is created; what is missing is an error.</summary>
        None,
        /// <summary>Nothing is created or checked.</summary>
        SchemaAlreadyExists
    }

    public interface IDataStore
    {
        AutoCreateOption AutoCreateOption { get; }
    }

    /// <summary>One unit of store work: a write transaction commits or rolls back as a whole.</summary>
    public abstract class StoreTransaction : IDisposable
    {
        private bool done;

        public void Commit()
        {
            if (done)
                return;
            done = true;
            OnCommit();
        }

        public void Dispose()
        {
            if (done)
                return;
            done = true;
            OnRollback();
        }

        protected abstract void OnCommit();
        protected abstract void OnRollback();
    }

    public abstract class DataStoreBase : IDataStore
    {
        public const string XpoProviderTypeParameterName = "XpoProvider";

        protected DataStoreBase(AutoCreateOption autoCreateOption)
        {
            AutoCreateOption = autoCreateOption;
        }

        public AutoCreateOption AutoCreateOption { get; }

        protected bool CanCreateDatabase => AutoCreateOption == AutoCreateOption.DatabaseAndSchema || AutoCreateOption == AutoCreateOption.DatabaseOnly;
        protected bool CanCreateSchema => AutoCreateOption == AutoCreateOption.DatabaseAndSchema || AutoCreateOption == AutoCreateOption.SchemaOnly;

        internal abstract StoreTransaction BeginTransaction(bool write, IsolationLevel isolationLevel);

        /// <summary>Creates the table or adds its missing columns as AutoCreateOption allows.</summary>
        internal abstract void UpdateSchema(DBTable table);

        /// <summary>The rows of the table (those whose column equals the value, when a column is
        /// given); a table that does not exist yet has none.</summary>
        internal abstract List<IDictionary<string, object>> SelectRows(StoreTransaction tx, DBTable table, string column, object value);

        /// <summary>Adds a row; returns the key the store generated for an identity key left out.</summary>
        internal abstract object InsertRow(StoreTransaction tx, DBTable table, IDictionary<string, object> values);
        internal abstract void UpdateRow(StoreTransaction tx, DBTable table, IDictionary<string, object> values, object key);
        internal abstract void DeleteRow(StoreTransaction tx, DBTable table, object key);

        internal virtual int ExecuteNonQuery(StoreTransaction tx, string sql)
        {
            throw new NotSupportedException(string.Format("{0} does not run SQL.", GetType().Name));
        }

        protected SchemaCorrectionNeededException SchemaMissing(string what)
        {
            return new SchemaCorrectionNeededException(string.Format("{0} does not exist and AutoCreateOption {1} does not create it.", what, AutoCreateOption));
        }
    }
}

namespace DevExpress.Xpo.DB.Exceptions
{
    public class UnableToOpenDatabaseException : Exception
    {
        public UnableToOpenDatabaseException(string connectionString, Exception innerException)
            : base(string.Format("Unable to open database. Connection string: '{0}'; Error: '{1}'", connectionString, innerException?.Message), innerException)
        {
        }
    }

    /// <summary>A SQL statement the store ran failed.</summary>
    public class SqlExecutionErrorException : Exception
    {
        public SqlExecutionErrorException(string sql, string parameters, Exception innerException)
            : base(string.Format("Executing Sql '{0}' with parameters '{1}' exception '{2}'", sql, parameters, innerException?.Message), innerException)
        {
        }
    }

    public class SchemaCorrectionNeededException : Exception
    {
        public SchemaCorrectionNeededException(string message) : base(message) { }
    }

    /// <summary>Callers tell a schema update that timed out from other failures; this stand-in
    /// never raises it.</summary>
    public class UpdateSchemaTimeoutException : Exception
    {
        public UpdateSchemaTimeoutException(string message) : base(message) { }
    }
}
