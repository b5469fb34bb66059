/*
 * Extends the generic data helper so the Gantt can learn the key of a record it has just inserted.
 * When connecting to data, it subscribes to the Inserted event of an SqlDataSource or
 * ObjectDataSource. The handler stores the new key in lastInsertedId, and GetLastInsertedId hands
 * it out.
 */
using DevExpress.Web.ASPxGantt.Internal;
using DevExpress.Web.Internal;
using System.Data.Common;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxGantt.Internal {
    public class GanttDataHelper : DataHelper {
        
        public GanttDataHelper(ASPxGantt control, string name)
            : base(control, name)
        { }
        /// <summary>
        /// Holds the key from the most recent insert only. Each Inserted event overwrites it, and
        /// it stays null until one fires.
        /// </summary>
        object lastInsertedId;
        ASPxGantt DataControl {
            get { return (ASPxGantt)Control; }
        }
       
        protected override void ConnectToData() {
            base.ConnectToData();
            var actualDataSource = GetActualDataSource();
            var sqlDataSource = actualDataSource as SqlDataSource;
            if(sqlDataSource != null)
                sqlDataSource.Inserted += OnSqlDataSourceInserted;
            var objectDataSource = actualDataSource as ObjectDataSource;
            if(objectDataSource != null)
                objectDataSource.Inserted += OnObjectDataSourceInserted;
        }

        System.Web.UI.IDataSource GetActualDataSource() {
            var ds = GetDataSource();
            // When the data source is wrapped in a ReadOnlyDataSource, the assigned DataSource
            // object is used instead, so the event handlers attach to that object.
            if(ds is ReadOnlyDataSource)
                return DataSource as System.Web.UI.IDataSource;
            return ds;
        }

        private void OnObjectDataSourceInserted(object sender, ObjectDataSourceStatusEventArgs e) {
            lastInsertedId = e.ReturnValue;
        }
        private void OnSqlDataSourceInserted(object sender, SqlDataSourceStatusEventArgs e) {
            DbConnection connection = e.Command.Connection;
            DbCommand command = connection.CreateCommand();
            // Runs SELECT @@IDENTITY on the insert's own connection. On SQL Server this returns
            // the last identity value produced in that session.
            command.CommandText = "SELECT @@IDENTITY";
            lastInsertedId = command.ExecuteScalar();
        }

        public object GetLastInsertedId() {
            return lastInsertedId;
        }
    }
}
