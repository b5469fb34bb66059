/*
 * Reads project settings out of the XPO data store: root tag prototypes, OPC UA entity references
 * for tags, the application name, and the historian, event, audit-trace, string-locale and
 * redundancy settings. Most readers open a short-lived unit of work from cachedUnitOfWorks and
 * dispose it before returning. The application name, event and audit connections and the default
 * historian connection all take the first UFUAConfiguration, or build one in memory when none
 * exists, and apply EnsureDefaultSettings(defaultAppName). The application name is cached per
 * thread in threadLabels under lockObject, which CreateEntityReference relies on.
 * FindTagPrototypes instead queries the shared unitOfWork.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using DevExpress.Xpo;
using Opc.Ua;
using OPCUAViewModel;
using LanroTix.Helpers;
using UFUAHistorianModel;
using UFUAHistorianModel.Helpers;
using UFUAModel;
using ViewModelLib;

namespace LanroTix.Document
{
    public partial class UFUAServerDocument : ViewModelBase, DocumentManager.ComponentService.IDocument
    {
        /// <summary>
        /// Returns the root prototype named tagOwner, one with no UFUATagOwner, followed
        /// depth-first by the prototypes that its members with sub-tags refer to. If there is no
        /// such root, the result is empty, and if several match, only the first is used.
        /// </summary>
        private List<UFUATagPrototype> FindTagPrototypes(string tagOwner)
        {
            var result = new List<UFUATagPrototype>();
            var tagItem =
                new XPQuery<UFUATagPrototype>(unitOfWork, true).Where(item => item.Name == tagOwner && item.UFUATagOwner == null)
                    .ToList();
            if (tagItem.Count > 0)
            {
                result.Add(tagItem[0]);
                // Only members with sub-tags are followed; their TagType names the prototype to
                // recurse into, while leaf members end the descent.
                foreach (var subTag in tagItem[0].GetTagMembers(false).AsParallel().Where(subTag => subTag.HasSubTags)
                    .Select(tag => tag.TagType).ToList())
                {
                    var nestedRootParentTags = FindTagPrototypes(subTag);
                    result.AddRange(nestedRootParentTags);
                }
            }
            return result;
        }

        internal OPCUAEntityReference CreateEntityReference(string tagName, string applicationUriString)
        {
            string tagQualifiedName = null;
            // A new NamespaceTable holds only the standard UA namespace, so this is 1 + 2 - 1 = 2
            // whatever the server's own table contains.
            var namespaceIndex = (ushort)(new NamespaceTable().Count + 2 - 1);
            string tagUrlEncoding = null;
            // With applicationUriString "App" and tagName "Area/Pump", the identifier is
            // "App/Area/Pump" in namespace 2.
            var nodeId = new NodeId(string.Format("{0}/{1}", applicationUriString, tagName), namespaceIndex);
            if (tagName.Contains('/'))
            {
                var builder = new StringBuilder();
                // For "Area/Pump", each token gets the index appended and tokens are joined with
                // '/', giving "Area:2/Pump:2".
                foreach (var currentToken in tagName.Split(new[] {'/'}).ToList())
                {
                    if (builder.Length > 0)
                        builder.Append('/');
                    builder.AppendFormat("{0}:{1}", currentToken, namespaceIndex);
                }
                // Both branches keep the raw tag name for the URI; only the qualified name gets
                // the per-token index.
                tagUrlEncoding = tagName;
                tagQualifiedName = builder.ToString();
            }
            else
            {
                tagUrlEncoding = tagName;
                tagQualifiedName = string.Format("{0}:{1}", tagName, namespaceIndex);
            }
            // Passing false lets the per-thread cache answer without a database read after the
            // first lookup on this thread.
            var applicationName = GetApplicationName(false);
            // The namespace URI is the tag name followed by "/" and the application name.
            return new OPCUAEntityReference(null, applicationName, ResolveDefaultPath(false), tagQualifiedName, nodeId,
                string.Format("nsu={0}/{1}", tagUrlEncoding, applicationName), null, tagQualifiedName, true);
        }

        /// <summary>
        /// Replaces the calling thread's cached label. Dictionary keys are unique, so the loop
        /// removes at most one entry, and Add then cannot hit a duplicate key.
        /// </summary>
        private void SetThreadEntry(string value)
        {
            lock (lockObject)
            {
                while (threadLabels.ContainsKey(Thread.CurrentThread))
                {
                    threadLabels.Remove(Thread.CurrentThread);
                }
                threadLabels.Add(Thread.CurrentThread, value);
            }
        }

        /// <summary>
        /// With resetCache true the cache is skipped, the store is read again, and the new value
        /// overwrites this thread's entry. The lock is released before the read, so several threads
        /// can query at once, each writing only its own key.
        /// </summary>
        internal string GetApplicationName(bool resetCache = false)
        {
            string result;
            if (!resetCache)
            {
                lock (lockObject)
                {
                    if (threadLabels.ContainsKey(Thread.CurrentThread))
                    {
                        result = threadLabels[Thread.CurrentThread];
                        return result;
                    }
                }
            }
            var cu = cachedUnitOfWorks.BeginUnitOfWork();
            try
            {
                var config =
                    new XPQuery<UFUAConfiguration>(cu.UnitOfWork, true).Select(configuration => configuration).FirstOrDefault();
                if (config == null)
                {
                    // The new configuration exists only in this unit of work; this method never
                    // commits it.
                    config = new UFUAConfiguration(cu.UnitOfWork);
                }
                config.EnsureDefaultSettings(defaultAppName);
                result = config.ApplicationName;
                SetThreadEntry(result);
            }
            finally
            {
                cu?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Maps each historian setting's Name to its connection string, including nested settings.
        /// Blank strings get the default connection when setDefaultIfEmpty is true, and an empty
        /// string otherwise. An empty store yields an empty dictionary without calling
        /// GetHistorianConnection. Names must be unique because Dictionary.Add throws on a repeat.
        /// </summary>
        internal IDictionary<string, string> GetHistorianConnections(bool setDefaultIfEmpty = true)
        {
            var result = new Dictionary<string, string>();
            using (var cu = cachedUnitOfWorks.BeginUnitOfWork())
            {
                var storesObjects =
                    new XPQuery<UFUAHistorianSettings>(cu.UnitOfWork, true).AsParallel()
                        .Select(item => item).ToList();
                if (storesObjects.Count > 0)
                {
                    // The default is fetched once, through a second unit of work, and only when
                    // some entry may need it.
                    var defaultValue = setDefaultIfEmpty? GetHistorianConnection():string.Empty;
                    foreach (var item in storesObjects)
                    {
                        if (string.IsNullOrEmpty(item.ConnectionSettings))
                            result.Add(item.Name, defaultValue);
                        else
                            result.Add(item.Name, item.ConnectionSettings);
                    }
                }
            }
            return result;
        }
        /// <summary>The project's texts (StringModel): each culture's texts by key.</summary>
        internal IDictionary<string, IDictionary<string, string>> GetStringLocales()
        {
            var result = new Dictionary<string, IDictionary<string, string>>();
            using (var cu = cachedUnitOfWorks.BeginUnitOfWork())
            {
                // The indexer lets a later record with the same culture replace an earlier one,
                // while ToDictionary throws if one locale repeats a key.
                foreach (var locale in new XPQuery<StringModel.UFStringLocale>(cu.UnitOfWork, true).ToList())
                    result[locale.Locale] = locale.UFStringLocaleTexts.ToDictionary(text => text.Key, text => text.Value);
            }
            return result;
        }

        /// <summary>
        /// Returns HistorianDefaultConnection, falling back to whatever EnsureDefaultSettings
        /// supplies when no configuration is stored.
        /// </summary>
        internal string GetHistorianConnection()
        {
            var connectionString = string.Empty;
            using (var cu = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    var config =
                       new XPQuery<UFUAConfiguration>(cu.UnitOfWork, true).AsParallel().Select(
                           configuration => configuration).FirstOrDefault();
                    if (config == null)
                    {
                        config = new UFUAConfiguration(cu.UnitOfWork);
                    }
                    config.EnsureDefaultSettings(defaultAppName);
                    connectionString = config.HistorianDefaultConnection;
                }
            return connectionString;
        }
        
        /// <summary>
        /// Same lookup as GetHistorianConnection, but returns EventDefaultConnection.
        /// </summary>
        internal string GetEventConnection()
        {
            var connectionString = string.Empty;
            using (var cu = cachedUnitOfWorks.BeginUnitOfWork())
            {
                var config =
                    new XPQuery<UFUAConfiguration>(cu.UnitOfWork, true).AsParallel().Select(
                        configuration => configuration).FirstOrDefault();
                if (config == null)
                {
                    config = new UFUAConfiguration(cu.UnitOfWork);
                }
                config.EnsureDefaultSettings(defaultAppName);
                connectionString = config.EventDefaultConnection;
            }
            return connectionString;
        }

        /// <summary>
        /// True as soon as any tag has AuxVars.IsActive set; inactive tags alone count as none.
        /// </summary>
        internal bool HasTags()
        {
            using (var cu = cachedUnitOfWorks.BeginUnitOfWork())
            {
                return new XPQuery<UFUATag>(cu.UnitOfWork, true).AsParallel().Where(item => item.AuxVars.IsActive).FirstOrDefault() != null;
            }
        }
        /// <summary>
        /// Same lookup pattern, returning AuditTraceDefaultConnection.
        /// </summary>
        internal string GetAuditTraceConnection()
        {
            using (var cu = cachedUnitOfWorks.BeginUnitOfWork())
            {
                var config =
                    new XPQuery<UFUAConfiguration>(cu.UnitOfWork, true).AsParallel().Select(
                        configuration => configuration).FirstOrDefault();
                if (config == null)
                {
                    config = new UFUAConfiguration(cu.UnitOfWork);
                }
                config.EnsureDefaultSettings(defaultAppName);
                return config.AuditTraceDefaultConnection;
            }
        }

        /// <summary>
        /// Finds a non-nested historian setting by name and returns an empty string when none
        /// matches. Without a TableName, ConnectionSettings is returned as stored, even blank. With
        /// TableName "Line1" and blank ConnectionSettings, the default historian connection is used
        /// and given table Line1 via SetTableName.
        /// </summary>
        internal string GetHistorianConnectionFor(string locator)
        {
            var result = string.Empty;
            using (var cu = cachedUnitOfWorks.BeginUnitOfWork())
            {
                var settings = new XPQuery<UFUAHistorianSettings>(cu.UnitOfWork, true).AsParallel().Where(item => item.Name == locator && !item.IsNestedSetting).FirstOrDefault();
                if (settings != null)
                {
                    result = settings.ConnectionSettings;
                    if (!string.IsNullOrWhiteSpace(settings.TableName))
                    {
                        if (string.IsNullOrWhiteSpace(result))
                            result = GetHistorianConnection();
                        result = HistorianHelper.SetTableName<UFUAAuditDataItem>(result,
                            settings.TableName);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Splits the first configuration's comma-separated list without trimming, so "a, b" gives
        /// "a" and " b". Returns null when no configuration exists or the list is empty, and unlike
        /// the other readers it never creates a default configuration.
        /// </summary>
        internal string[] GetRedundancyServers()
        {
            using (var cu = cachedUnitOfWorks.BeginUnitOfWork())
            {
                var connectionStrings =
                    new XPQuery<UFUAConfiguration>(cu.UnitOfWork, true).AsParallel().Select(
                        configuration => configuration).ToList();
                if (connectionStrings.Count>0)
                    if (!string.IsNullOrEmpty(connectionStrings[0].ListRedundancyServers))
                        return connectionStrings[0].ListRedundancyServers.Split(',');
            }
            return null;
        }
    }
}
