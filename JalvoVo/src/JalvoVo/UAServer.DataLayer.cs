/*
 * Builds the XPO data layer that the OPC UA server uses for its user model, starting from a
 * connection string chosen by command-line arguments. CreateUserModelDataLayer picks that string
 * under a lock and calls CreateDataLayer. It then reads the first UFUserSettings record and, when
 * that record names a shared connection repository, replaces the first layer with one built from
 * that string. CreateDataLayer registers the persistent types and, for an in-memory store, copies
 * the data file to a temp path, watches the original, loads the copy and checks its protection
 * code; any other string opens an XPO provider directly. Both methods share dataLayer,
 * configWatcher and serverListTempFile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Encryption;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Xpo.Metadata;
using Licensing.Payloads;
using Opc.Ua;
using Opc.Ua.Server;
using Utilities.IO;
using Utilities.Logger;
using XpoHelpers;
using JalvoVo.Properties;
using GalvaTec;
using LogDestination = Utilities.Logger.LoggerDestination;

namespace JalvoVo
{
    /// <summary>
    /// Implementacja      <see cref="Opc.Ua.Server.StandardServer" />
    /// </summary>
    /// <seealso cref="Opc.Ua.Server.StandardServer" />
	public partial class UAServer:StandardServer
	{
        /// <summary>
        /// Creates the user model data layer.
        /// </summary>
        /// <returns>IDataLayer.</returns>
        protected IDataLayer CreateUserModelDataLayer() 
		{
			// The lock serializes creation, so concurrent callers get the same layer; once
			// dataLayer is non-null it is returned unchanged.
			lock (lockObject)
			{
				if(dataLayer==null)
				{
					var xpoParameters = Utility.CommandLine.Parse(Environment.GetCommandLineArgs());
					string connectionString;
					// Argument precedence: the first resource-keyed argument (in-memory file),
					// then -database with optional -server, then a second resource-keyed argument
					// taken verbatim as a full connection string; with none, the string is empty
					// and CreateDataLayer returns null.
					if (xpoParameters.ArgPairs.ContainsKey(ResourceDecryptor.GetResourceString(5018)))
					{
						connectionString = InMemoryDataStore.GetConnectionString(
							xpoParameters.ArgPairs[ResourceDecryptor.GetResourceString(5018)]);
					}
					else if (xpoParameters.ArgPairs.ContainsKey("-database"))
					{
						if (xpoParameters.ArgPairs.ContainsKey("-server"))
						{
                            connectionString = MSSqlConnectionProvider.GetConnectionString(
								xpoParameters.ArgPairs["-server"],
								xpoParameters.ArgPairs["-database"]);
                        }
						else
						{
							// Without -server the database is opened on the fixed LocalDB
							// instance.
							connectionString = MSSqlConnectionProvider.GetConnectionString(
								"(localdb)\\v11.0",
								xpoParameters.ArgPairs["-database"]);
                        }
					}
					else if (xpoParameters.ArgPairs.ContainsKey(ResourceDecryptor.GetResourceString(5108)))
					{
						connectionString = xpoParameters.ArgPairs[ResourceDecryptor.GetResourceString(5108)];
					}
					else
					{
						connectionString = string.Empty;
                    }

                    // A null result skips the settings lookup and is returned as is, so the next
                    // call tries again.
                    dataLayer = CreateDataLayer(connectionString);

					if (dataLayer != null)
					{
						using (var uow = new UnitOfWork(dataLayer))
						{
                            var q = new XPQuery<UFUserSettings>(uow).Select(x => x);
                            var entity = q.ToList();
                            // Only the first settings record is read. The current watcher and
                            // layer are released before the second layer is built; CreateDataLayer
                            // may start a new watcher if the shared string is also a file store,
                            // and a null result leaves dataLayer null.
                            if (entity.Count > 0)
                            {
                                this.connectionString = entity[0].SharedConnectionRepository;
                                if (!string.IsNullOrEmpty(this.connectionString))
                                {
                                    if (configWatcher != null)
                                    {
                                        configWatcher.EnableRaisingEvents = false;
                                    }

                                    configWatcher?.Dispose();
                                    configWatcher = null;
                                    dataLayer.Dispose();
                                    dataLayer = CreateDataLayer(this.connectionString);
                                }
                            }
                        }
					}
				}

                return dataLayer;
			}
        }

        /// <summary>
        /// Creates the user model data layer.
        /// </summary>
        /// <returns>IDataLayer.</returns>
        private IDataLayer CreateDataLayer(string connectionString)
		{
			/*
             ** register oid converter and xpo helper assemblies
             */
			var reflectionDictionary=new ReflectionDictionary();
			// One reflection dictionary holds every persistent class from the UFUser assembly plus
			// ProtectionFile, for either kind of layer.
			reflectionDictionary.GetDataStoreSchema(typeof(UFUser).Assembly);
			reflectionDictionary.GetDataStoreSchema(typeof(ProtectionFile));
			string originalName = null;
			string fileName = null;

			try
			{
				var helper=new ConnectionStringParser(connectionString);
				if(helper.GetPartByName(ResourceDecryptor.GetResourceString(3866))==InMemoryDataStore.XpoProviderTypeString)
				{
					originalName = fileName = helper.GetPartByName(ConnectionStringPartName);
					var tempFilePath=Path.GetTempFileName();
					File.Copy(fileName, tempFilePath,true);
					helper.UpdatePartByName(ConnectionStringPartName,tempFilePath);
					connectionString = helper.GetConnectionString();
					fileName = tempFilePath;
					// Each temp copy path is added to serverListTempFile.
					serverListTempFile.Add(tempFilePath);
				}
            }
            catch (Exception)
			{
			}

			/*
             ** if file has been specified
             */
			if(!string.IsNullOrEmpty(originalName))
			{
				// Any earlier watcher is disabled and disposed first, so only one watcher raises
				// HandleConfigFileChanged.
				if (configWatcher != null)
				{
					configWatcher.EnableRaisingEvents = false;
					configWatcher.Dispose();
					configWatcher = null;
				}

				/*
                 ** initialize the configuration file watcher
                 */
				try
				{
					// The original file, not the temp copy, is watched for LastWrite. If the
					// constructor throws, configWatcher stays null and no handler is attached.
					var directory=Path.GetDirectoryName(originalName);
					var filter=Path.GetFileName(originalName);
					configWatcher=new FileSystemWatcher(directory,filter)
					{
						IncludeSubdirectories=true,NotifyFilter=NotifyFilters.LastWrite
					};
				}
				catch
				{
					/*
                     ** filer unauthorized access errors
                     */
				}
                
				if (configWatcher != null)
				{
					configWatcher.Changed+=HandleConfigFileChanged;
					configWatcher.EnableRaisingEvents=true;
				}
			}

			// An empty string, for example when no arguments were given, yields no layer.
			if (string.IsNullOrEmpty(connectionString))
			{
				return null;
			}

			/*
             ** support for in-memory databases
             */
			if(!string.IsNullOrEmpty(fileName))
			{
				// The store is filled from the temp copy; if that file is missing, it stays empty
				// and its schema is auto-created.
				var dataStore=new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, true);

				/*
                 ** check if the file exists
                 */
				if(File.Exists(fileName))
				{
					try
					{
						// Plain XML is read only when isProtected is false and the file is XML.
						// Otherwise the text is decrypted with RijndaelCipher into Base64, decoded
						// to bytes and parsed as XML. A read failure is logged and the layer is
						// still built.
						if (!isProtected && FileSystem.IsXmlFile(fileName))
						{
							/*
                             ** read the contents of the file
                             */
							dataStore.ReadXml(fileName);
						}
						else
						{
							/*
                             ** read the database from the encrypted stream
                             */
							using(var stream1=new MemoryStream(Convert.FromBase64String(RijndaelCipher.DecryptFromBase64(File.ReadAllText(fileName),null))))
							{
								var reader=XmlReader.Create(stream1);
								dataStore.ReadXml(reader);
							}
						}
					}
					catch
					{
						var message = string.Format(Resources.ErrorReadingDocument, originalName);
						Utils.Trace(message);
						Logger.WriteToEventLog(Resources.LoggerSource, message, EventLogEntryType.Error, Utilities.Logger.LoggerDestination.Log);
					}
				}

				/*
                 ** validate system protection code
                 */
				var safeDataLayer=new ThreadSafeDataLayer(reflectionDictionary,dataStore);
				using(var uow=new UnitOfWork(safeDataLayer))
				{
					// Guid.Empty means no protection code is stored and is accepted; any other
					// code must equal id, or the layer is rejected with null.
					var protectionCode=XpoHelper.GetProtectionCode(uow);
					if(protectionCode!=Guid.Empty)
					{
						/*
                         ** validate the code
                         */
						if(id!=protectionCode)
						{
                            var message = string.Format(Resources.ErrorValidatingDocument, originalName);
                            Utils.Trace(message);
							Logger.WriteToEventLog(Resources.LoggerSource,message, EventLogEntryType.Error,Utilities.Logger.LoggerDestination.Log);
                            return null;
                        }
					}
				}
				return safeDataLayer;
			}

			/*
             ** load the data
             */
			try
			{
                // Non-file strings go to XPO's provider, which creates the database and schema
                // when missing.
                var provider=XpoDefault.GetConnectionProvider(connectionString,AutoCreateOption.DatabaseAndSchema);
                return new ThreadSafeDataLayer(reflectionDictionary,provider);
			}
			catch (Exception exception)
			{
                /*
                 ** log to console
                 */

                string msg = string.Format(Resources.ErrorOpeningDocument, XpoHelper.GetConnectionStringWithoutPassword(connectionString), exception.InnerException != null ? exception.InnerException.Message : exception.Message);

                // The logged message omits the password and prefers the inner exception's message;
                // callers receive null.
                Utils.Trace(msg);
                Logger.WriteToEventLog(Resources.LoggerSource, msg, EventLogEntryType.Error, Utilities.Logger.LoggerDestination.Log);
                return null;
			}
		}
	}
}
