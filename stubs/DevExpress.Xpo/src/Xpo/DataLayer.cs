// Stand-in for DevExpress XPO: data layers (a dictionary joined to a data store) and XpoDefault,
// which opens the store that an XPO connection string names ("XpoProvider=...;...").
using System;
using System.Collections.Generic;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public interface IDataLayer : IDisposable
    {
        XPDictionary Dictionary { get; }
    }

    public abstract class DataLayerBase : IDataLayer
    {
        private readonly HashSet<XPClassInfo> updatedClasses = new HashSet<XPClassInfo>();

        protected DataLayerBase(XPDictionary dictionary, IDataStore provider)
        {
            Dictionary = dictionary ?? new ReflectionDictionary();
            Store = (DataStoreBase)provider;
        }

        public XPDictionary Dictionary { get; }
        internal DataStoreBase Store { get; }

        /// <summary>Makes or extends the class's table once per data layer.</summary>
        internal void EnsureSchema(XPClassInfo classInfo)
        {
            lock (updatedClasses)
            {
                if (updatedClasses.Contains(classInfo))
                    return;
                Store.UpdateSchema(classInfo.Table);
                updatedClasses.Add(classInfo);
            }
        }

        public void Dispose()
        {
        }
    }

    public class SimpleDataLayer : DataLayerBase
    {
        public SimpleDataLayer(IDataStore provider) : base(null, provider) { }
        public SimpleDataLayer(XPDictionary dictionary, IDataStore provider) : base(dictionary, provider) { }
    }

    /// <summary>Sessions of several threads may share it: the stores lock their own work.</summary>
    public class ThreadSafeDataLayer : DataLayerBase
    {
        public ThreadSafeDataLayer(XPDictionary dictionary, IDataStore provider) : base(dictionary, provider) { }
    }

    public static class XpoDefault
    {
        private static IDataLayer defaultDataLayer;

        /// <summary>The data layer of sessions made without one: an in-memory store.</summary>
        internal static IDataLayer GetDefaultDataLayer()
        {
            return defaultDataLayer ?? (defaultDataLayer = new SimpleDataLayer(new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, false)));
        }

        public static IDataLayer GetDataLayer(string connectionString, AutoCreateOption autoCreateOption)
        {
            return GetDataLayer(connectionString, new ReflectionDictionary(), autoCreateOption);
        }

        public static IDataLayer GetDataLayer(string connectionString, XPDictionary dictionary, AutoCreateOption autoCreateOption)
        {
            return new SimpleDataLayer(dictionary, GetConnectionProvider(connectionString, autoCreateOption));
        }

        public static IDataLayer GetDataLayer(string connectionString, XPDictionary dictionary, AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect)
        {
            objectsToDisposeOnDisconnect = new IDisposable[0];
            return GetDataLayer(connectionString, dictionary, autoCreateOption);
        }

        /// <summary>The store that the connection string names: InMemoryDataStore (with its
        /// Data Source file) or MySql. Other providers are not served by this stand-in.</summary>
        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption)
        {
            var parser = new ConnectionStringParser(connectionString);
            string provider = parser.GetPartByName(DataStoreBase.XpoProviderTypeParameterName);
            parser.RemovePartByName(DataStoreBase.XpoProviderTypeParameterName);
            switch (provider)
            {
                case InMemoryDataStore.XpoProviderTypeString:
                    return new InMemoryDataStore(parser.GetPartByName("Data Source"),
                        string.Equals(parser.GetPartByName("Read Only"), "true", StringComparison.OrdinalIgnoreCase), autoCreateOption);
                case MySqlConnectionProvider.XpoProviderTypeString:
                    return new MySqlConnectionProvider(parser.GetConnectionString(), autoCreateOption);
                default:
                    throw new NotSupportedException(string.Format("The XPO provider '{0}' is not available in this build.",
                        string.IsNullOrEmpty(provider) ? MSSqlConnectionProvider.XpoProviderTypeString : provider));
            }
        }
    }
}
