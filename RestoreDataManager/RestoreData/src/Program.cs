using System;
using System.Data;
using System.IO;
using System.Linq;
using DataLoggerModel.Helpers;
using DataWriter;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using RestoreDataManager;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using Utilities;
using XpoHelpers;

namespace RestoreData
{
    /// <summary>
    /// The restore tool: RestoreData -s source -d destination -schema N -MainProcess pid [-c info.xml] [-r].
    /// For the historian and event schemas the source is the XPO connection string of a safely
    /// file and the destination the logger's connection; for the data logger the source is the
    /// file, the destination the plain connection and -c the DataLoggerInfo. -r marks the rows as
    /// synchronised now (redundancy server). Exits 0 once the rows are in the destination, else 1
    /// with the error on the error stream (RestoreDataHelper then keeps the file).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string source = null, destination = null, info = null;
            int schema = -1;
            bool redundancy = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-s": source = args[++i]; break;
                    case "-d": destination = args[++i]; break;
                    case "-schema": schema = int.Parse(args[++i]); break;
                    case "-mainprocess": i++; break;
                    case "-c": info = args[++i]; break;
                    case "-r": redundancy = true; break;
                }
            }
            try
            {
                switch ((DBSchemaType)schema)
                {
                    case DBSchemaType.Historian:
                        RestoreHistorianData(source, destination, redundancy);
                        break;
                    case DBSchemaType.EventLogger:
                        Copy<UFUAAuditLogItem>(source, destination, redundancy, (from, to, item) => { });
                        break;
                    case DBSchemaType.DataLogger:
                        RestoreDataLoggerRows(source, destination, XmlHelper.FromXml<DataLoggerInfo>(File.ReadAllText(info)));
                        break;
                    default:
                        throw new ArgumentException("Usage: RestoreData -s <source> -d <destination> -schema <0|1|2> -MainProcess <pid> [-c <info file>] [-r]");
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.InnerException?.Message ?? ex.Message);
                return 1;
            }
        }

        /// <summary>Each data item goes under the destination's data log of its node (made
        /// when the node has none there).</summary>
        private static void RestoreHistorianData(string source, string destination, bool redundancy)
        {
            Copy<UFUAAuditDataItem>(source, destination, redundancy, (from, to, item) =>
            {
                UFUAAuditDataLog log = from.GetObjectByKey<UFUAAuditDataLog>(item.DataLogRef);
                item.DataLogRef = HistorianHelper.GetOrCreateAuditDataLogOid(to, log.NodeId, log.Name, log.HistoricalName, log.Description);
            });
        }

        /// <summary>Copies every T of the source store into the destination, with a hook to
        /// adjust each copy, in one commit.</summary>
        private static void Copy<T>(string source, string destination, bool redundancy, Action<UnitOfWork, UnitOfWork, T> adjust) where T : PersistentBase
        {
            using (IDataLayer sourceLayer = HistorianHelper.CreateSimpleDataLayer<T>(source, AutoCreateOption.SchemaAlreadyExists))
            using (IDataLayer destinationLayer = HistorianHelper.CreateDataLayer<T>(destination))
            using (var from = new UnitOfWork(sourceLayer))
            using (var to = new UnitOfWork(destinationLayer))
            {
                XPClassInfo classInfo = to.GetClassInfo(typeof(T));
                // The members but the key; the copied classes reference no other objects.
                var cloner = new CloneIXPSimpleObjectHelper(from, to, false, false, false, false);
                foreach (T item in new XPQuery<T>(from).ToList())
                {
                    T copy = cloner.Clone(item, false, null);
                    if (redundancy)
                        classInfo.FindMember("RedundancySyncTime")?.SetValue(copy, DateTime.UtcNow);
                    adjust(from, to, copy);
                }
                to.CommitChanges();
            }
        }

        private static void RestoreDataLoggerRows(string source, string destination, DataLoggerInfo info)
        {
            using (var writer = new DataSetWriter(info.DataProvider, destination))
            {
                DataTable rows = writer.ImportDataFromXmlFile(source);
                writer.InsertRows(new DataView(rows));
                writer.Commit();
            }
        }
    }
}
