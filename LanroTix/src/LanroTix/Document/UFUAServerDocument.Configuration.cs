/*
 * Reads data-logger connection settings and the configuration record through XPO queries, builds
 * OPC UA entity references for the server and its datasources, and opens a document from a project
 * folder. Most lookups open a short-lived unit of work from cachedUnitOfWorks and dispose it
 * before returning. GetConfiguration without inExecution, GetFlatListFromNodeID and the
 * ConfigurationId setter use the document's own unitOfWork instead. FromFile derives both the
 * in-memory connection string and the document path from one folder, then opens the session,
 * optionally rejects an empty document, checks protection and sets the title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DocumentManager.ComponentService;
using OPCUAViewModel;
using Opc.Ua;
using LanroTix.Helpers;
using LanroTix.Properties;
using UFUAModel;
using UFUAServerInfo;
using Utilities;
using ViewModelLib;

namespace LanroTix.Document
{
	public partial class UFUAServerDocument : ViewModelBase, IDocument
	{
		/// <summary>
		/// Maps each logger name to "provider;connection", or to the historian connection (empty
		/// when addDefault is false) if its readable connection string is empty. A duplicate logger
		/// name makes Dictionary.Add throw. With no loggers the dictionary comes back empty and
		/// GetHistorianConnection is not called.
		/// </summary>
		internal IDictionary<string, string> GetConnectionStrings(bool addDefault = true)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			using (CachedUnitOfWork cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
			{
				List<DataLoggerModel.DataLoggerSettings> list = new XPQuery<DataLoggerModel.DataLoggerSettings>(cachedUnitOfWork.UnitOfWork, true).AsParallel().Select((DataLoggerModel.DataLoggerSettings r) => r).ToList();
				if (list.Count > 0)
				{
					string defaultConnection = addDefault ? GetHistorianConnection() : string.Empty;
					foreach (DataLoggerModel.DataLoggerSettings dataLoggerSettings in list)
					{
						if (string.IsNullOrEmpty(dataLoggerSettings.ReadableConnectionString))
						{
							dictionary.Add(dataLoggerSettings.Name, defaultConnection);
						}
						else
						{
							dictionary.Add(dataLoggerSettings.Name, $"{dataLoggerSettings.ConnectionSettings.DataProvider};{dataLoggerSettings.ConnectionSettings.Connection}");
						}
					}
					return dictionary;
				}
			}
			return dictionary;
		}

		internal string GetConnectionStringByName(string dataLoggerName)
		{
			using (CachedUnitOfWork cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
			{
				// Takes the first logger with a matching name; a missing logger or an empty
				// readable string both end in string.Empty.
				DataLoggerModel.DataLoggerSettings dataLoggerSettings = new XPQuery<DataLoggerModel.DataLoggerSettings>(cachedUnitOfWork.UnitOfWork, true).AsParallel().Where((DataLoggerModel.DataLoggerSettings r) => r.Name == dataLoggerName)
					.FirstOrDefault();
				if (dataLoggerSettings != null && !string.IsNullOrEmpty(dataLoggerSettings.ReadableConnectionString))
				{
					return $"{dataLoggerSettings.ConnectionSettings.DataProvider};{dataLoggerSettings.ConnectionSettings.Connection}";
				}
			}
			return string.Empty;
		}

		internal string GetUniqueConnectionString(string dataLoggerConnectionString)
		{
			using (CachedUnitOfWork cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
			{
				// Single throws when no logger, or more than one, has this exact Connection value,
				// so callers get a name only for a unique match.
				return new XPQuery<DataLoggerModel.DataLoggerSettings>(cachedUnitOfWork.UnitOfWork, true).AsParallel().Where((DataLoggerModel.DataLoggerSettings r) => r.ConnectionSettings.Connection == dataLoggerConnectionString).Select((DataLoggerModel.DataLoggerSettings r) => r.Name)
					.Single();
			}
		}

		internal OPCUAEntityReference CreateEntityReference(string nodeIdStr)
		{
			// Index is the new table's count plus one; a table holding one URI gives 1 + 2 - 1 =
			// 2.
			ushort namespaceIndex = (ushort)(new NamespaceTable().Count + 2 - 1);
			string aNamespaceUri = GetApplicationName(false);
			// The identifier is the caller's string as given, and the display name pairs it with
			// the application namespace URI.
			NodeId nodeId = new NodeId($"{nodeIdStr}", namespaceIndex);
			return new OPCUAEntityReference(null, aNamespaceUri, ResolveDefaultPath(false), null, nodeId, $"Datasource {nodeIdStr} : {aNamespaceUri}", null, null, true);
		}

		internal OPCUAEntityReference CreateNamedEntityReference(string datasourceName)
		{
			ushort namespaceIndex = (ushort)(new NamespaceTable().Count + 2 - 1);
			string aNamespaceUri = GetApplicationName(false);
			// Same namespace index as CreateEntityReference, but the node id is prefixed
			// "Datasource/", so "Pump" becomes "Datasource/Pump".
			return new OPCUAEntityReference(null, aNamespaceUri, ResolveDefaultPath(false), null, new NodeId($"Datasource/{datasourceName}", namespaceIndex), $"Datasource {datasourceName}", null, null, true);
		}

		public OPCUAEntityReference GetServerOPCUAEntityReference()
		{
			string aNamespaceUri = GetApplicationName(false);
			// Points at the standard Server object node and uses its node id text as the display
			// name.
			return new OPCUAEntityReference(null, aNamespaceUri, ResolveDefaultPath(false), null, ObjectIds.Server, ObjectIds.Server.ToString(), null, null, true);
		}

		public List<UFUATag> GetFlatListFromNodeID(List<string> nodeIdList)
		{
			// Returns only folder tags whose "parentId.identifier" user data appears in
			// nodeIdList; parent "A" with identifier "B" matches the entry "A.B".
			return new XPQuery<UFUATag>(unitOfWork, true).AsParallel().Where((UFUATag t) => t.IsFolder).Where(delegate(UFUATag f)
			{
				return nodeIdList.FindIndex((string u) => u == $"{f.UserData.Get(UFUATag.USERDATA_PARENT_ID)}.{f.UserData.Get(UFUATag.USERDATA_IDENTIFIER)}") >= 0;
			}).ToList();
		}

		public UFUAConfiguration GetConfiguration(bool inExecution = false)
		{
			if (inExecution)
			{
				using (CachedUnitOfWork cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
				{
					List<UFUAConfiguration> list = (from r in new XPQuery<UFUAConfiguration>(cachedUnitOfWork.UnitOfWork, true).AsParallel()
						select r).ToList();
					if (list.Count != 0)
						cachedUnitOfWork.KeepUnitOfWork = true;
					// Only the first record counts; with none, a new UFUAConfiguration is
					// constructed in the same unit of work.
					return (list.Count != 0) ? list[0] : new UFUAConfiguration(cachedUnitOfWork.UnitOfWork);
				}
			}
			// Outside execution the query runs on the document's unitOfWork, with the same
			// first-or-new rule.
			List<UFUAConfiguration> configurations = (from r in new XPQuery<UFUAConfiguration>(unitOfWork, true).AsParallel()
				select r).ToList();
			return (configurations.Count != 0) ? configurations[0] : new UFUAConfiguration(unitOfWork);
		}

		internal string GetServerDisplayName()
		{
			using (CachedUnitOfWork cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
			{
				string serverName = UFUAServerInfo.UFUAServerInfo.GetServerName();
				List<UFUAConfiguration> list = (from r in new XPQuery<UFUAConfiguration>(cachedUnitOfWork.UnitOfWork, true).AsParallel()
					select r).ToList();
				// Gives "Server, App" when a configuration exists, otherwise just the server name.
				return (list.Count == 0) ? serverName : $"{serverName}, {list[0].ApplicationName}";
			}
		}

		private static string BuildInMemoryConnectionString(string fileName)
		{
			// The document lies in the project folder: "<folder>/<TypeLabel>/<DefaultProjectName><DefaultFileExt>".
			string filePath = BuildDocumentFilePath(fileName);
			return InMemoryDataStore.GetConnectionString($"{filePath}");
		}

		private static string BuildDocumentFilePath(string filePath)
		{
			// Joins with forward slashes whatever the platform separator is.
			return string.Format("{0}/{1}/{2}{3}", filePath, Settings.Default.TypeLabel, Settings.Default.DefaultProjectName, Settings.Default.DefaultFileExt);
		}

		/// <summary>
		/// Returns null for an empty path, a missing file when bCreateNew is false, an empty
		/// document when bCreateNew is false and bCheckEmpty is true, a failed protection check, or
		/// any exception.
		/// </summary>
		public static UFUAServerDocument FromFile(string path, IDocumentManager manager, IDocument parent, bool bCreateNew = true, bool bCheckEmpty = true, bool bUseCacheUow = false)
		{
			try
			{
				if (string.IsNullOrEmpty(path))
				{
					return null;
				}
				string inMemoryConnectionString = BuildInMemoryConnectionString(path);
				string documentPath = BuildDocumentFilePath(path);
				// With bCreateNew true a missing file is not an error and the session is opened
				// anyway.
				if (!bCreateNew && !string.IsNullOrEmpty(documentPath) && !File.Exists(documentPath))
				{
					return null;
				}
				UFUAServerDocument uFUAServerDocument = new UFUAServerDocument
				{
					connectionString = inMemoryConnectionString,
					documentFilePath = documentPath,
					Parent = parent
				};
				uFUAServerDocument.OpenSession(bUseCacheUow);
				if (!bCreateNew && bCheckEmpty)
				{
					if (uFUAServerDocument.IsEmpty)
					{
						// Disposed before returning null so the opened session does not outlive
						// the rejected document.
						uFUAServerDocument.Dispose();
						return null;
					}
				}
				if (!uFUAServerDocument.VerifyProtection(parent))
				{
					uFUAServerDocument.Dispose();
					Log.ErrorFormat(Resources.ErrorValidatingDocument, path);
					return null;
				}
				// The title comes from the last path segment without its extension, so
				// ".../Plant.v1" gives "Plant".
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
				uFUAServerDocument.ApplyDocumentTitle(fileNameWithoutExtension);
				return uFUAServerDocument;
			}
			catch
			{
				Log.ErrorFormat(Resources.ErrorReadingDocument, path);
			}
			return null;
		}

		[Browsable(false)]
		public bool IsDisposed
		{
			get
			{
				return bObjectDisposed;
			}
		}

		[Browsable(false)]
		public string ConnectionString
		{
			get
			{
				return connectionString;
			}
		}

		[Browsable(false)]
		private Guid ConfigurationId
		{
			get
			{
				// Guid.Empty marks "not loaded"; when no configuration exists nothing is cached,
				// so the next read queries again.
				if (cachedConfigurationId == Guid.Empty)
				{
					using (CachedUnitOfWork cachedUnitOfWork = cachedUnitOfWorks.BeginUnitOfWork())
					{
						List<UFUAConfiguration> list = (from r in new XPQuery<UFUAConfiguration>(cachedUnitOfWork.UnitOfWork, true).AsParallel()
							select r).ToList();
						if (list.Count == 0)
						{
							return Guid.Empty;
						}
						cachedConfigurationId = list[0].ConfigurationId;
					}
				}
				return cachedConfigurationId;
			}
			set
			{
				// Skips the query when the value is unchanged; if no configuration record exists,
				// neither the record nor the cache changes.
				if (cachedConfigurationId == value)
				{
					return;
				}
				List<UFUAConfiguration> list = (from r in new XPQuery<UFUAConfiguration>(unitOfWork, true).AsParallel()
					select r).ToList();
				if (list.Count > 0)
				{
					list[0].ConfigurationId = value;
					cachedConfigurationId = value;
				}
			}
		}
	}
}
