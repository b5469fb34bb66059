/*
 * Builds the OPC UA server's ResourceManager of localized strings from command-line options. The
 * arguments pick a connection string. For an in-memory XML store, the database file is copied to a
 * temp file and its directory is searched for custom-string spreadsheets. Strings from those files
 * are added first. Only when none were imported is the database opened, its protection code
 * compared with id, and each locale's texts added; a fixed set of default entries is added last
 * before the manager is returned.
 */
using System;
using System.Collections.Generic;
using Targets = System.Diagnostics.EventLogEntryType;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using XpoHelpers;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using Opc.Ua;
using Opc.Ua.Server;
using System.Linq;
using Utilities.Logger;
using Utilities.ImportExportUtils;
using Utilities.IO;
using Utility;

namespace JalvoVo
{
    public partial class UAServer : StandardServer
    {
        /// <summary>
        /// Overrides the StandardServer factory method, so the base server receives the manager
        /// built and returned here.
        /// </summary>
        protected override ResourceManager CreateResourceManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            // The logger's using block spans all of the building below, so it is disposed whether
            // the method returns normally or an exception leaves it; its creating and created
            // messages both go to the event log.
            using (new StopWatcherLogger(Properties.Resources.LoggerSource, LoggerDestination.EventLog,
                Properties.Resources.CreatingResourceManager, Properties.Resources.CreatedResourceManager))
            {
                {
                    ResourceManager resourceManager = new ResourceManager(server, configuration);
                    // Environment.GetCommandLineArgs includes the program path as its first
                    // element; only the named pairs in ArgPairs are read below.
                    CommandArgs args = CommandLine.Parse(Environment.GetCommandLineArgs());

                    string connectionString = null;
                    string DBName = null;
                    string tempFilePath = null;
                    string customStringsPath = null;
                    // customStringsImported decides later whether the database is read at all;
                    // tempFileCopied guards the final delete so that only a temp copy, never the
                    // source file, is removed.
                    bool customStringsImported = false;
                    bool tempFileCopied = false;

                    // The options are tried in a fixed order: CSV, then a connection string, then
                    // the persisted one, and a later option is ignored when an earlier one is
                    // present. With none of them the connection string stays empty and the
                    // database step below is skipped.
                    if (args.ArgPairs.ContainsKey(Constants.ARG_CSV))
                    {
                        connectionString = InMemoryDataStore.GetConnectionString(args.ArgPairs[Constants.ARG_CSV]);
                    }
                    else if (args.ArgPairs.ContainsKey(Constants.ARG_CONNECTIONSTRING))
                    {
                        // When the binary argument is given, its value is passed as the first
                        // argument to GetConnectionString; otherwise Constants.ARG_HISTORIAN takes
                        // its place.
                        if (args.ArgPairs.ContainsKey(Constants.ARG_BINARY))
                        {
                            connectionString = MSSqlConnectionProvider.GetConnectionString(args.ArgPairs[Constants.ARG_BINARY], args.ArgPairs[Constants.ARG_CONNECTIONSTRING]);
                        }
                        else
                        {
                            connectionString = MSSqlConnectionProvider.GetConnectionString(Constants.ARG_HISTORIAN, args.ArgPairs[Constants.ARG_CONNECTIONSTRING]);
                        }
                    }
                    else if (args.ArgPairs.ContainsKey(Constants.ARG_ONETOUSE_PERSISTED))
                    {
                        // This value is used as a complete connection string with nothing built
                        // around it.
                        connectionString = args.ArgPairs[Constants.ARG_ONETOUSE_PERSISTED];
                    }
                    else
                    {
                        connectionString = string.Empty;
                    }

                    // Work on a temporary copy of a file based database
                    try
                    {
                        // Any failure in this block, such as an unparsable string, a missing file
                        // or a failed copy, is swallowed and leaves the variables as far as they
                        // were set. If it happens after DBName is assigned but before the copy,
                        // tempFilePath still names the source file and tempFileCopied stays false.
                        ConnectionStringParser helper = new ConnectionStringParser(connectionString);
                        // Only the in-memory XML provider points at a file; other providers pass
                        // through untouched, with tempFilePath still null.
                        if (helper.GetPartByName(DataStoreBase.XpoProviderTypeParameterName) == InMemoryDataStore.XpoProviderTypeString)
                        {
                            // DBName keeps the original path for error messages even after
                            // tempFilePath is redirected to the copy.
                            DBName = tempFilePath = helper.GetPartByName(ConnectionStringPartName);
                            if (tempFilePath.Length > 0)
                            {
                                // Forward slashes become backslashes so one LastIndexOf finds the
                                // directory; for example C:/data/db.xml gives C:\data\db.xml and a
                                // customStringsPath of C:\data\ with the trailing separator kept.
                                tempFilePath = tempFilePath.Replace('/', '\\');
                                var index = tempFilePath.LastIndexOf('\\');
                                if (index != -1)
                                    customStringsPath = tempFilePath.Substring(0, index + 1);
                            }

                            // The connection string is rewritten to a fresh temp file, so every
                            // read below uses the copy and the source database file is touched
                            // only by File.Copy.
                            string copyFilePath = Path.GetTempFileName();
                            // Backslashes are mapped back to the platform separator before the
                            // file system is used.
                            File.Copy(tempFilePath.Replace('\\', Path.DirectorySeparatorChar), copyFilePath, true);
                            helper.UpdatePartByName(ConnectionStringPartName, copyFilePath);
                            connectionString = helper.GetConnectionString();
                            tempFilePath = copyFilePath;
                            tempFileCopied = true;
                        }
                    }
                    catch (Exception) { }

                    // Add custom strings from files beside the database
                    if (!string.IsNullOrEmpty(customStringsPath))
                    {
                        try
                        {
                            List<object> rows = new List<object>();
                            string[] headers = null;
                            // Only files directly in the database's directory that match the
                            // CustomStringsExt setting are read; subdirectories are not searched.
                            string[] files = Directory.GetFiles(customStringsPath.Replace('\\', Path.DirectorySeparatorChar), Properties.Settings.Default.CustomStringsExt, SearchOption.TopDirectoryOnly);

                            for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
                            {
                                string file = files[fileIndex];
                                // rows is reused for each file and cleared first, while headers is
                                // passed by ref and replaced by the import.
                                rows.Clear();
                                ImportExport.ImportFromFile(file, rows, ref headers);
                                // The flag is reassigned for every file, so after the loop it
                                // reflects the last file read: true only if that file had columns
                                // and at least one row.
                                customStringsImported = headers.Length != 0 && rows.Count > 0;

                                if (headers.Length == 0)
                                {
                                    Logger.WriteToEventLog(Properties.Resources.LoggerSource, string.Format(Properties.Resources.ResourcesMessagesPrefix, string.Format(StringModel.Properties.Resources.ImportErrorFileNoCols, file)), Targets.Error, LoggerDestination.EventLog);
                                    continue;
                                }

                                // Column 0 holds the string key and each later header is a culture
                                // name; for example, headers Key, en-US and de give two candidate
                                // languages.
                                for (int column = 1; column < headers.Length; column++)
                                {
                                    CultureInfo ci = null;
                                    try
                                    {
                                        ci = CultureInfo.GetCultureInfo(headers[column]);
                                    }
                                    catch { } //ignore wrong culture exception

                                    // Unknown names and neutral cultures are logged and skipped,
                                    // so in that example de is rejected while en-US is used.
                                    if (ci == null || ci.IsNeutralCulture)
                                    {
                                        Logger.WriteToEventLog(Properties.Resources.LoggerSource, string.Format(Properties.Resources.CultureNullOrNeutral, headers[column]), Targets.Error, LoggerDestination.EventLog);
                                        continue;
                                    }

                                    foreach (object row in rows)
                                    {
                                        string[] values = row as string[];
                                        // Rows that are not string arrays, or are too short for
                                        // this column, are skipped; a row holding only a key is
                                        // skipped when column is 1.
                                        if (values == null || values.Length < column + 1)
                                            continue;

                                        try
                                        {
                                            // Empty cells add nothing, and an exception from Add
                                            // is logged with the file name while the remaining
                                            // rows continue.
                                            if (!string.IsNullOrEmpty(values[column]))
                                                resourceManager.Add(values[0], headers[column], values[column]);
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.WriteToEventLog(Properties.Resources.LoggerSource, string.Format(Properties.Resources.ImportStringException, ex.Message, file), Targets.Error, LoggerDestination.EventLog);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    // The database is read only when the spreadsheets imported nothing and a
                    // connection string exists.
                    if (!customStringsImported && !string.IsNullOrEmpty(connectionString))
                    {
                        IDataLayer dl = null;
                        InMemoryDataStore db = null;
                        UnitOfWork uow = null;

                        // A non-empty tempFilePath means the in-memory XML provider, whose file is
                        // loaded here by hand; any other connection string goes to
                        // XpoDefault.GetDataLayer in the else branch.
                        if (!string.IsNullOrEmpty(tempFilePath))
                        {
                            db = new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema, true);
                            // If the file does not exist, the store is wrapped in the data layer
                            // with no content loaded.
                            if (File.Exists(tempFilePath))
                            {
                                // Every branch, and the catch, breaks after one attempt, so the
                                // loop body runs once.
                                while (true)
                                {
                                    try
                                    {
                                        // When isProtected is set, or the file is not recognised
                                        // as XML, its text is decrypted from Base64 with
                                        // RijndaelCipher and the result is Base64-decoded into the
                                        // XML bytes; plain XML files are read directly.
                                        if (isProtected)
                                        {
                                            using (var stream = new MemoryStream(Convert.FromBase64String(Encryption.RijndaelCipher.DecryptFromBase64(File.ReadAllText(tempFilePath), null))))
                                            {
                                                XmlReader reader = XmlReader.Create(stream);
                                                db.ReadXml(reader);
                                                break;
                                            }
                                        }
                                        else if (FileSystem.IsXmlFile(tempFilePath))
                                        {
                                            db.ReadXml(tempFilePath);
                                            break;
                                        }
                                        else
                                        {
                                            using (var stream = new MemoryStream(Convert.FromBase64String(Encryption.RijndaelCipher.DecryptFromBase64(File.ReadAllText(tempFilePath), null))))
                                            {
                                                XmlReader reader = XmlReader.Create(stream);
                                                db.ReadXml(reader);
                                                break;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // A read or decrypt failure is traced and logged under the
                                        // original DBName, and loading goes on with whatever the
                                        // store holds.
                                        string doc = string.Format(Properties.Resources.ErrorReadingDocument, DBName);
                                        Opc.Ua.Utils.Trace(doc);
                                        Logger.WriteToEventLog(Properties.Resources.LoggerSource, doc, Targets.Error, LoggerDestination.EventLog);
                                        break;
                                    }
                                }
                            }

                            dl = new SimpleDataLayer(db);
                        }
                        else
                        {
                            // The connection string from the arguments is opened as given, with
                            // the database and schema created when missing.
                            dl = XpoDefault.GetDataLayer(connectionString, AutoCreateOption.DatabaseAndSchema);
                        }

                        uow = new UnitOfWork(dl);
                        try
                        {
                            // A Guid.Empty protection code accepts any document; any other code
                            // must equal id, or the strings are not loaded and only an error is
                            // logged.
                            Guid prot = XpoHelper.GetProtectionCode(uow);
                            if (prot != Guid.Empty && id != prot)
                            {
                                string doc = string.Format(Properties.Resources.ErrorValidatingDocument, DBName);
                                Opc.Ua.Utils.Trace(doc);
                                Logger.WriteToEventLog(Properties.Resources.LoggerSource, doc, Targets.Error, LoggerDestination.EventLog);
                            }
                            else
                            {
                                // Add Strings from database to server
                                XPQuery<StringModel.UFStringLocale> Query = new XPQuery<StringModel.UFStringLocale>(uow);
                                // All UFStringLocale records are materialized into a list before
                                // iterating.
                                var CultureSource = Query.Select(q => q).ToList();

                                foreach (StringModel.UFStringLocale cs in CultureSource)
                                {
                                    CultureInfo ci = null;
                                    try
                                    {
                                        ci = CultureInfo.GetCultureInfo(cs.Locale);
                                    }
                                    catch { } //ignore wrong culture exception

                                    // Unknown and neutral locales are logged with the same message
                                    // and skipped.
                                    if (ci == null)
                                    {
                                        Logger.WriteToEventLog(Properties.Resources.LoggerSource, string.Format(Properties.Resources.CultureNullOrNeutral, cs.Locale), Targets.Error, LoggerDestination.EventLog);
                                        continue;
                                    }
                                    else if (ci.IsNeutralCulture)
                                    {
                                        Logger.WriteToEventLog(Properties.Resources.LoggerSource, string.Format(Properties.Resources.CultureNullOrNeutral, cs.Locale), Targets.Error, LoggerDestination.EventLog);
                                        continue;
                                    }

                                    // The texts of one locale are added concurrently, so
                                    // resourceManager.Add must tolerate parallel calls. The key
                                    // is passed first here, as in the spreadsheet path.
                                    Parallel.ForEach(cs.UFStringLocaleTexts, cslt =>
                                    {
                                        resourceManager.Add(cslt.Key, cs.Locale, cslt.Value);
                                    });
                                }
                            }
                        }
                        finally
                        {
                            // The unit of work is disposed even when reading the strings throws.
                            if (uow != null)
                                uow.Dispose();
                        }

                        // The data layer is disposed after its unit of work, and then the temp
                        // copy is deleted; a failed delete is ignored.
                        dl.Dispose();

                        if (tempFileCopied && !string.IsNullOrEmpty(tempFilePath))
                        {
                            try
                            {
                                File.Delete(tempFilePath);
                            }
                            catch { }
                        }
                    }

                    // These nine fixed entries for three keys are added after all imports, on
                    // every path that reaches the return.
                    resourceManager.Add("DefaultString1", "Locale1", "DefaultText1");
                    resourceManager.Add("DefaultString1", "Locale2", "DefaultText2");
                    resourceManager.Add("DefaultString1", "Locale3", "DefaultText3");
                    resourceManager.Add("DefaultString2", "Locale4", "DefaultText4");
                    resourceManager.Add("DefaultString2", "Locale1", "DefaultText5");
                    resourceManager.Add("DefaultString2", "Locale3", "DefaultText6");
                    resourceManager.Add("DefaultString3", "Locale4", "DefaultText7");
                    resourceManager.Add("DefaultString3", "Locale1", "DefaultText8");
                    resourceManager.Add("DefaultString3", "Locale3", "DefaultText9");

                    return resourceManager;
                }
            }
        }
    }
}
