using System.Collections.Generic;
using DocumentManager.ComponentService;

namespace LanroTix.ComponentService
{
    /// <summary>
    /// The lookups other parts make in a project's server configuration (the members of
    /// LanroTixManagerComponent): each takes a document of the project and answers from the
    /// project's .UFUAServer document.
    /// </summary>
    public interface ILanroTixManager
    {
        string GetServerEntityReference(IDocument parent, bool bCheckEmpty = false);

        string GetAlarmsSourceEntityReference(IDocument parent, string sourcePath);

        bool IsEventDataProtectionEnabled(IDocument parent);

        bool IsHistorianDataProtectionEnabled(IDocument parent, string historian);

        bool IsAtLeastOneAuditTraceEnabled(IDocument parent);

        string GetHistorianDefaultConnection(IDocument parent, bool createTable = false);

        string GetHistorianConnection(IDocument parent, string historian);

        string GetDataLoggerConnection(IDocument parent, string datalogger);

        string GetEventDefaultConnection(IDocument parent, bool createTable = false);

        string GetAuditTraceDefaultConnection(IDocument parent, bool createTable = false);

        IDictionary<string, string> GetHistorianConnections(IDocument parent, bool usedefault = true);

        string[] GetServerUriArray(IDocument parent);

        IDictionary<string, string> GetDataLoggerConnections(IDocument parent, bool usedefault = true);

        IDictionary<string, IDictionary<string, string>> GetStringLocales(IDocument parent);

        string GetDataLoggerTableName(IDocument parent, string name);

        IEnumerable<string> GetFlatListTags(IDocument parent);

        IDictionary<string, IList<string>> GetFlatListPrototypes(IDocument parent);

        IDictionary<string, string> GetFlatListPrototypeInstances(IDocument parent);

        IDictionary<string, string> GetAlarmCommandsOnDbClick(IDocument parent);

        string GetTagEntityReference(IDocument parent, string tagName, string instance, bool inExecution = false, bool useCachedUow = false);

        string GetNodeIdEntityReference(IDocument parent, string tagName, string nodeID);

        string GetWriteValuesEntityReference(IDocument parent, string driverName);

        string GetReadValuesEntityReference(IDocument parent, string driverName);

        IList<string> GetDataLoggerSettingsNameList(IDocument parent, bool bReloadDocument = true, bool inExecution = false);

        IList<string> GetHistoricalSettingsNameList(IDocument parent, bool bReloadDocument = true, bool inExecution = false);

        IList<string> GetAuditTraceTagNameList(IDocument parent, bool bReloadDocument = true, bool inExecution = false);

        IList<List<string>> GetDataLoggerSettings(IDocument parent);

        string GetDataLoggerDataTable(IDocument parent, string DataLoggerName, bool inExecution = false);

        IList<string> GetDataLoggerColumnList(IDocument parent, string rootName);

        bool UsesAggreagatedTables(IDocument parent, string rootName);

        bool RemoveListTags(IDocument parent, List<string> resolvedNodeIds);

        string GetTagEngineeringUnit(IDocument parent, string nodeid);

        Dictionary<string, string> GetTagsEngineeringUnit(IDocument parent);

        IList<List<string>> GetDataLoggerColumnSettingList(IDocument parent, string rootName);

        string GetDefApplicationName(IDocument parent);

        string GetServiceName(IDocument parent);

        string GetHistorianName(IDocument parent, object resolvednodeid);

        string GetServerConfigurationId(IDocument parent);
    }
}
