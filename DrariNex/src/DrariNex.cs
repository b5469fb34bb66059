/*
 * Keeps the latest value and statistics of OPC UA tags in a database chosen by each tag's name,
 * written on a delayed one-shot timer and read back on demand. AddLogEntity queues an entity by
 * NodeId, replacing any earlier one, and arms the timer. The timer callback takes the queue as a
 * snapshot and hands it to Try, which replaces the stored row of each node, throttled per node by
 * the same delay. GetDataValue reads the single stored row back into an entity, rebuilding the
 * typed value with ConvertValue. One lock object guards the queue, the timer, the running flag and
 * every database access, and Dispose flushes whatever is still queued.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using log4net;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Reflection;

namespace DrariNex
{
    public class DrariNex : IDisposable
    {
        /// <summary>
        /// Lock for savePersistences, saveTagsTimer and iSCRunning and around each database access;
        /// Monitor is re-entrant, so the nested takes in DelayTries and StopInternal do not block.
        /// </summary>
        readonly object shareObject;
        /// <summary>
        /// Pending saves keyed by NodeId; a newer entity for the same node replaces the queued one,
        /// so only the latest state is written.
        /// </summary>
        private readonly Dictionary<string, UFUATagLogEntity> savePersistences;
        /// <summary>
        /// UTC time of the last save pass per NodeId, used by Try to defer a node written less than
        /// one delay ago.
        /// </summary>
        private readonly Dictionary<string, DateTime> lastSave;
        /// <summary>
        /// Database file paths whose backup and delete failed; the next GetDataLayer for such a
        /// path backs it up and deletes it before opening.
        /// </summary>
        private readonly List<string> usedDb;
        private static readonly ILog _log = LogManager.GetLogger(Assembly.GetEntryAssembly(), Properties.Resources.Server);
        /// <summary>
        /// One-shot timer that is pending only between DelayTries and the start of its callback;
        /// null otherwise.
        /// </summary>
        private Timer saveTagsTimer;
        /// <summary>
        /// True while a timer callback is saving its snapshot; StopInternal waits on it and
        /// DelayTries arms no new timer while it is set.
        /// </summary>
        private bool iSCRunning;
        /// <summary>
        /// Set by StopInternal; afterwards AddLogEntity ignores entities and the callback does not
        /// reschedule itself.
        /// </summary>
        private bool stop;
        private readonly string defSettings;
        private bool disposed;

        public DrariNex(string defSettings)
        {
            shareObject = new object();
            savePersistences = new Dictionary<string, UFUATagLogEntity>();
            lastSave = new Dictionary<string, DateTime>();
            usedDb = new List<string>();
            this.defSettings = defSettings;
        }

        /// <summary>
        /// Returns an XPO data layer for the entity's database, creating the file and schema if
        /// needed, or null with an empty disposables array when it cannot. tagName overrides the
        /// entity's tag name in the connection string, and hardFail allows one retry after clearing
        /// file attributes.
        /// </summary>
        private IDataLayer GetDataLayer(UFUATagLogEntity tagLogEntity, out IDisposable[] disposablesDataLayer,
            bool hardFail = true, string tagName = null)
        {
            string dataSourceFilePath = null;
            try
            {

                // The path is built from defSettings, the type label, the tag name and the default
                // extension, so each tag name maps to its own data source.
                string connectionString = XpoHelpers.XpoHelper.GetConnectionString(defSettings, Properties.Settings.Default.TypeLabel, tagName ?? tagLogEntity.TagName, Properties.Settings.Default.DefaultFileExt);

                dataSourceFilePath = XpoHelpers.XpoHelper.GetDataSourceFilePath(connectionString);

                if (dataSourceFilePath != null)
                {
                    // A path recorded after a failed recovery is removed from the list and its
                    // file is moved to a ".backup" copy, so the layer below starts with a fresh
                    // database.
                    if (usedDb.Contains(dataSourceFilePath))
                    {
                        usedDb.Remove(dataSourceFilePath);
                        if (File.Exists(dataSourceFilePath))
                        {
                            File.Copy(dataSourceFilePath, dataSourceFilePath + ".backup", true);
                            File.Delete(dataSourceFilePath);
                        }
                    }
                }

                // The schema is built from every persistent class in the assembly of
                // TagPersistence, and AutoCreateOption.DatabaseAndSchema creates a missing file or
                // tables.
                ReflectionDictionary reflectionDictionary = new ReflectionDictionary();
                reflectionDictionary.GetDataStoreSchema(typeof(TagPersistence).Assembly);
                return XpoDefault.GetDataLayer(connectionString, reflectionDictionary, DevExpress.Xpo.DB.AutoCreateOption.DatabaseAndSchema, out disposablesDataLayer);
            }
            catch (PathTooLongException ex)
            {
                string message;
                int i;
                // A path too long for the full tag name is retried once with only the part after
                // the last dot, e.g. "Line1.Motor.Speed" becomes "Speed". A name without a dot
                // returns null without logging.
                if (tagName == null && tagLogEntity.TagName != null)
                {
                    if ((i = tagLogEntity.TagName.LastIndexOf('.')) != -1)
                    {
                        return GetDataLayer(tagLogEntity, out disposablesDataLayer, true, tagLogEntity.TagName.Substring(i + 1));
                    }
                }
                else
                {
                    // Reached when the shortened name also failed or the tag name is null; the
                    // failure is logged and null is returned.
                    message = string.Format(Properties.Resources.ErrorCreatingDataLayer, tagLogEntity.TagName, ex.Message);
                    Console.WriteLine(string.Format(Properties.Resources.TimeStampOnMessage, DateTime.Now, message));
                    _log.Error(message);
                }
            }
            catch (Exception ex)
            {
                string message;
                try
                {
                    // For any other failure an existing file is treated as unusable: it is backed
                    // up and deleted so the next call can recreate it.
                    if (dataSourceFilePath != null && File.Exists(dataSourceFilePath))
                    {
                        // Access denied on the file: attributes are reset to Normal and, on the
                        // first attempt only, opening is retried with hardFail false so a second
                        // denial cannot recurse.
                        if (ex.InnerException is UnauthorizedAccessException)
                        {
                            File.SetAttributes(dataSourceFilePath, FileAttributes.Normal);

                            if (hardFail)
                            {
                                return GetDataLayer(tagLogEntity, out disposablesDataLayer, false, tagName);
                            }
                        }

                        // The ".backup" copy overwrites any earlier backup of the same file.
                        File.Copy(dataSourceFilePath, dataSourceFilePath + ".backup", true);
                        File.Delete(dataSourceFilePath);
                    }
                }
                catch
                {
                    // Backup or delete failed too; the path is remembered so the next GetDataLayer
                    // deletes the file before opening.
                    usedDb.Add(dataSourceFilePath);
                }

                // The inner exception's message is preferred, as the data layer wraps the
                // underlying I/O error.
                message = string.Format(Properties.Resources.ErrorCreatingDataLayer, tagLogEntity.TagName, ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                Console.WriteLine(string.Format(Properties.Resources.TimeStampOnMessage, DateTime.Now, message));
                _log.Error(message);
            }

            disposablesDataLayer = new IDisposable[] { };
            return null;
        }

        /// <summary>
        /// Loads the stored state of entity.NodeId into the entity and returns true; returns false
        /// when no data layer could be opened or the query or copy throws. Runs under the shared
        /// lock, so it never overlaps a save.
        /// </summary>
        public bool GetDataValue(UFUATagLogEntity entity)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(shareObject, ref lockTaken);

                IDisposable[] disposablesDataLayer;
                IDataLayer dataLayer = GetDataLayer(entity, out disposablesDataLayer);

                if (dataLayer == null)
                    return false;

                try
                {
                    using (UnitOfWork uow = new UnitOfWork(dataLayer))


                    {
                        try
                        {
                            String NodeId = entity.NodeId;
                            // Single throws when there is no row or more than one row for the
                            // node, which ends in the catch below and a false result.
                            TagPersistence q = new XPQuery<TagPersistence>(uow)
                                                .Single(x => x.NodeId == NodeId);


                            entity.Value.SourcePicoseconds = q.SourcePicoseconds;
                            entity.Value.ServerTimestamp = q.ServerTimeStamp;
                            entity.Value.ServerPicoseconds = q.ServerPicoseconds;
                            try
                            {
                                // A value that cannot be converted to the entity's type is
                                // skipped, leaving the previous Value while the status, timestamps
                                // and statistics are still loaded.
                                entity.Value.Value = ConvertValue(q.Value, entity.builtinType, entity.arraySizeOneDimension);
                            }
                            catch
                            {
                            }

                            entity.Value.StatusCode = (StatusCode)q.StatusCode;
                            entity.Value.SourceTimestamp = q.SourceTimeStamp;
                            entity.min = q.Min;
                            entity.max = q.Max;
                            entity.countUpdates = q.CountUpdates;
                            entity.totAverage = q.TotAverage;
                            entity.lastDoubleValue = q.LastDoubleValue;
                            entity.totalTimeOn = q.TotalTimeOn;
                            entity.lastTotalTimeOn = q.LastTotalTimeOn;
                        }
                        catch
                        {
                            //ATTENZIONE: LANCIATA LA CATCH ARRIVIAMO QUI E RESTITUISCO FALSE
                            return false;
                        }
                    }
                }
                finally
                {
                    // Runs on every path out of the using, including the early false return, so
                    // the layer and its disposables are released.
                    dataLayer.Dispose();
                    foreach (IDisposable disposable in disposablesDataLayer)
                        disposable.Dispose();
                }

                return true;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(shareObject);
            }
        }

        /// <summary>
        /// Rebuilds a typed value from what was stored, usually the text written by
        /// CopyEntityToPersistence. A positive arraySizeOneDimension asks for an array of exactly
        /// that length, and each element is converted recursively as a scalar.
        /// </summary>
        private static object ConvertValue(object value, BuiltInType builtinType, uint arraySizeOneDimension = 0)
        {
            object recoveredValue = value;
            int i;

            // Every array result has the requested length: shorter input leaves trailing elements
            // at their default, longer input is cut off.
            if (arraySizeOneDimension > 0)
            {
                if (recoveredValue is Array)
                {
                    Array readElements = recoveredValue as Array;
                    Array ret = Opc.Ua.TypeInfo.CreateArray(builtinType, new int[] { (int)arraySizeOneDimension });

                    for (i = 0; i < readElements.Length && i < ret.Length; i++)
                    {
                        ret.SetValue(ConvertValue(readElements.GetValue(i), builtinType, 0), i);
                    }

                    return ret;
                }

                if (recoveredValue is string)
                {
                    string[] chunks;
                    Array chunked;

                    // Brace list form, as a Variant writes an array: for example "{1|2|3}" with
                    // size 3 gives three elements, each converted as a scalar. Needs more than two
                    // characters, so "{}" is not treated as a list.
                    if ((recoveredValue as string).Length > 2 && (recoveredValue as string)[0] == '{' && (recoveredValue as string)[(recoveredValue as string).Length - 1] == '}')
                    {
                        chunks = (recoveredValue as string).Substring(1, (recoveredValue as string).Length - 2).Split(new string[] { "|" }, StringSplitOptions.None);
                        chunked = Opc.Ua.TypeInfo.CreateArray(builtinType, new int[] { (int)arraySizeOneDimension });
                        for (i = 0; i < chunks.Length && i < chunked.Length; i++)
                        {
                            chunked.SetValue(ConvertValue(chunks[i], builtinType, 0), i);
                        }

                        return chunked;
                    }

                    // Hex form for byte arrays: two hex digits per byte, e.g. "0A1B" with size 2
                    // gives {0x0A, 0x1B}; characters beyond size * 2 are ignored.
                    if (builtinType == BuiltInType.Byte && (recoveredValue as string).Length >= arraySizeOneDimension * 2)
                    {
                        Array tempArr = Opc.Ua.TypeInfo.CreateArray(builtinType, new int[] { (int)arraySizeOneDimension });
                        NumberFormatInfo provider = new NumberFormatInfo();
                        i = 0;
                        while (i < tempArr.Length)
                        {
                            tempArr.SetValue(byte.Parse((recoveredValue as string).Substring(i * 2, 2), NumberStyles.HexNumber, provider), i);
                            i++;
                        }

                        return tempArr;
                    }
                }

                // An array was requested but the value is neither an array, a brace list nor a
                // long enough hex string.
                throw new InvalidCastException(string.Format("Unable to cast {0} value to {1}[{2}] data type", value, builtinType, arraySizeOneDimension));
            }

            try
            {
                // Text is first turned into a number so the Convert calls below can handle it:
                // "true" and "false" in any case become 1 and 0, e.g. "True" for Boolean gives 1
                // and then true.
                if (recoveredValue is string && builtinType != BuiltInType.String)
                {
                    if (string.Compare((recoveredValue as string), "true", true) == 0)
                    {
                        value = 1;
                    }
                    else if (string.Compare((recoveredValue as string), "false", true) == 0)
                    {
                        value = 0;
                    }
                    else
                    {
                        // Numbers are parsed with "." as decimal separator and "," as group
                        // separator whatever the culture, e.g. "1,234.5" gives 1234.5; on failure
                        // the string is kept and the Convert below decides.
                        NumberFormatInfo provider = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
                        value = Convert.ToDouble(value, provider);
                    }
                }
            }
            catch
            {
            }

            // Double-to-integer conversion rounds to the nearest value, e.g. "3.7" for Int32 gives
            // 4; a value out of range makes Convert throw to the caller.
            switch (builtinType)
            {
                case BuiltInType.Boolean: { recoveredValue = Convert.ToBoolean(value); break; }
                case BuiltInType.Byte: { recoveredValue = Convert.ToByte(value); break; }
                case BuiltInType.SByte: { recoveredValue = Convert.ToSByte(value); break; }
                case BuiltInType.Int16: { recoveredValue = Convert.ToInt16(value); break; }
                case BuiltInType.UInt16: { recoveredValue = Convert.ToUInt16(value); break; }
                case BuiltInType.Int32: { recoveredValue = Convert.ToInt32(value); break; }
                case BuiltInType.UInt32: { recoveredValue = Convert.ToUInt32(value); break; }
                case BuiltInType.Int64: { recoveredValue = Convert.ToInt64(value); break; }
                case BuiltInType.UInt64: { recoveredValue = Convert.ToUInt64(value); break; }
                case BuiltInType.Float: { recoveredValue = Convert.ToSingle(value); break; }
                case BuiltInType.Double: { recoveredValue = Convert.ToDouble(value); break; }
            }

            // Types outside the switch, such as String, return the original value unchanged, not
            // the parsed double.
            return recoveredValue;
        }

        /// <summary>
        /// Queues the entity for a delayed save and arms the timer; ignored once disposed or
        /// stopped.
        /// </summary>
        public void AddLogEntity(UFUATagLogEntity entity)
        {
            if (disposed || stop)
                return;

            bool lockTaken = false;
            try
            {
                Monitor.Enter(shareObject, ref lockTaken);

                savePersistences[entity.NodeId] = entity;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(shareObject);
            }

            // Called outside the lock; DelayTries takes it again itself and arms no second timer
            // when one is pending or a save is running.
            DelayTries(TimeSpan.FromMilliseconds(Properties.Settings.Default.DelaySavePersistence));
        }

        /// <summary>
        /// Copies an entity's state into a persistence row; the value is stored as
        /// invariant-culture text, which ConvertValue parses back.
        /// </summary>
        private static void CopyEntityToPersistence(TagPersistence tp, UFUATagLogEntity entity)
        {
            tp.NodeId = entity.NodeId;
            tp.Value = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", entity.Value.WrappedValue);

            tp.StatusCode = entity.Value.StatusCode.Code;
            tp.Status = string.Format("{0}", entity.Value.StatusCode);
            tp.SourcePicoseconds = entity.Value.SourcePicoseconds;
            tp.SourceTimeStamp = entity.Value.SourceTimestamp;
            tp.ServerTimeStamp = entity.Value.ServerTimestamp;
            tp.ServerPicoseconds = entity.Value.ServerPicoseconds;

            tp.Max = entity.max;
            tp.Min = entity.min;
            tp.FriendlyName = entity.TagName;
            tp.CountUpdates = entity.countUpdates;
            tp.TotAverage = entity.totAverage;
            tp.LastDoubleValue = entity.lastDoubleValue;
            tp.TotalTimeOn = entity.totalTimeOn;
            tp.LastTotalTimeOn = entity.lastTotalTimeOn;
        }

        /// <summary>
        /// Arms a one-shot timer that fires after the given delay and saves a snapshot of the
        /// queue. Repeated calls while it is pending or running add nothing, as queued entities
        /// ride with the next snapshot.
        /// </summary>
        private void DelayTries(TimeSpan delay)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(shareObject, ref lockTaken);

                if (!iSCRunning && saveTagsTimer == null)
                    saveTagsTimer = new Timer(delegate
                    {
                        try
                        {
                            List<UFUATagLogEntity> listTags = new List<UFUATagLogEntity>();
                            bool lockTaken2 = false;
                            try
                            {
                                Monitor.Enter(shareObject, ref lockTaken2);

                                if (saveTagsTimer != null)
                                {
                                    // The timer is disposed and cleared first, so a DelayTries
                                    // call made after this point can arm a new one.
                                    saveTagsTimer.Dispose();
                                    saveTagsTimer = null;
                                }
                                iSCRunning = true;
                                // The queue is taken as a snapshot and the lock is released here.
                                // Try holds it only while writing each single node.
                                listTags.AddRange(savePersistences.Values);
                                savePersistences.Clear();
                            }
                            finally
                            {
                                if (lockTaken2)
                                    Monitor.Exit(shareObject);
                            }

                            // Called without the lock, so AddLogEntity can keep queueing while the
                            // snapshot is written.
                            Try(listTags, delay);
                        }
                        finally
                        {
                            // Clearing iSCRunning and pulsing wakes StopInternal's wait; the queue
                            // is then re-checked so entities added during the save, or deferred by
                            // Try, get a new timer.
                            lock (shareObject)
                            {
                                iSCRunning = false;
                                Monitor.PulseAll(shareObject);
                                if (!stop && savePersistences.Values.Count > 0)
                                {
                                    DelayTries(delay);
                                }
                            }
                        }
                    },
                        null, delay, TimeSpan.FromMilliseconds(-1));
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(shareObject);
            }
        }

        /// <summary>
        /// Writes each entity as the only row for its NodeId and empties the list. A delay of zero
        /// saves every entity at once; otherwise a node saved within the last delay is put back on
        /// the queue.
        /// </summary>
        private void Try(List<UFUATagLogEntity> entities, TimeSpan delay)
        {
            List<UFUATagLogEntity> notSavedEntities = new List<UFUATagLogEntity>();
            while (entities.Count > 0)
            {
                UFUATagLogEntity entity = entities[0];
                entities.RemoveAt(0);

                // E.g. with a 1000 ms delay, a node saved 300 ms ago is deferred and retried on
                // the next pass, while a node never saved is written now.
                if (delay == TimeSpan.Zero || !lastSave.ContainsKey(entity.NodeId) || DateTime.UtcNow - lastSave[entity.NodeId] > delay)
                {
                    lock (shareObject)
                    {
                        IDisposable[] disposablesDataLayer;
                        IDataLayer dataLayer = GetDataLayer(entity, out disposablesDataLayer);
                        if (dataLayer != null)
                        {
                            try
                            {
                                using (UnitOfWork uow = new UnitOfWork(dataLayer))
                                {
                                    String NodeId = entity.NodeId;
                                    // Every existing row for the node is deleted and one new row
                                    // inserted in the same commit, keeping a single row per node
                                    // as GetDataValue's Single expects.
                                    List<TagPersistence> listPers = new XPQuery<TagPersistence>(uow).Where(x => x.NodeId == NodeId).ToList();
                                    uow.Delete(listPers);

                                    TagPersistence persistence = new TagPersistence(uow);
                                    CopyEntityToPersistence(persistence, entity);
                                    uow.CommitChanges();
                                }
                            }
                            catch (Exception ex)
                            {
                                string message = string.Format(Properties.Resources.ErrorOnSaving, entity.TagName, ex.Message);
                                Console.WriteLine(string.Format(Properties.Resources.TimeStampOnMessage, DateTime.Now, message));
                                _log.Error(message);
                            }
                            finally
                            {
                                dataLayer.Dispose();
                                foreach (IDisposable disposable in disposablesDataLayer)
                                    disposable.Dispose();
                            }
                        }
                    }

                    // Recorded even when the data layer was null or the commit failed; such an
                    // entity is not re-queued.
                    lastSave[entity.NodeId] = DateTime.UtcNow;
                }
                else
                {
                    notSavedEntities.Add(entity);
                }
            }

            if (notSavedEntities.Count > 0)
            {
                lock (shareObject)
                {
                    while (notSavedEntities.Count > 0)
                    {
                        UFUATagLogEntity entity = notSavedEntities[0];
                        notSavedEntities.RemoveAt(0);

                        // A deferred entity is put back only when no newer one for the same node
                        // was queued in the meantime.
                        if (!savePersistences.ContainsKey(entity.NodeId))
                            savePersistences.Add(entity.NodeId, entity);
                    }
                }
            }
        }

        /// <summary>
        /// Stops scheduling, lets any running save finish, then saves everything still queued
        /// without throttling.
        /// </summary>
        private void StopInternal()
        {
            stop = true;

            AutoResetEvent handler = null;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(shareObject, ref lockTaken);
                if (saveTagsTimer != null)
                {
                    handler = new AutoResetEvent(false);
                    // Fires a pending timer at once; Dispose(handler) then signals the handler
                    // when the timer is disposed.
                    saveTagsTimer.Change(0, Timeout.Infinite);
                    saveTagsTimer.Dispose(handler);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(shareObject);
            }

            // Waited for outside the lock, since the callback needs the lock to finish.
            if (handler != null)
                handler.WaitOne();

            bool lockTaken2 = false;
            try
            {
                Monitor.Enter(shareObject, ref lockTaken2);
                // Monitor.Wait releases the lock until the callback's PulseAll.
                while (iSCRunning)
                    Monitor.Wait(shareObject);
                // TimeSpan.Zero bypasses lastSave, so every queued node is written.
                Try(savePersistences.Values.ToList(), TimeSpan.Zero);
                savePersistences.Clear();
            }
            finally
            {
                if (lockTaken2)
                    Monitor.Exit(shareObject);
            }

            // Some runtimes (Mono) signal the handler without waiting for a running callback, so
            // a save still running is waited for here.
            while (iSCRunning)
                Thread.Sleep(10);
        }

        /// <summary>
        /// Only the first call stops and flushes; later calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;

            StopInternal();
        }
    }
}
