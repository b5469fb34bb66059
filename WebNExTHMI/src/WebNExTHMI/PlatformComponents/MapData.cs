/*
 * Collects OPC UA latitude and longitude readings for a set of map tiles and pushes them in
 * batches to a SignalR client. On its first IdleExecution, each tile's LatTag and LonTag are
 * parsed into entity references, which are resolved, marked in use and watched for a
 * MonitoredItemViewModel. Once a monitored item exists, its DataValue changes flow through
 * CacheReading into valueCache, keyed by tile and axis, and CacheReading calls
 * PromoteIdleExecution again. Each IdleExecution drains the cache into one "mapvalues" message.
 * KeepAlive and IsAlive track client pings, and OnDispose stops loading, disposes observers and
 * releases the references.
 */
using Microsoft.AspNetCore.SignalR;
using Opc.Ua;
using OPCUAViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using ViewModelLib;

namespace WebNExTHMI.PlatformComponents
{
    public class MapData : ViewModelBase, UFInterfaces.IEntityReference
    {
        /// <summary>
        /// Holds the references of every tile whose two tags both parsed, latitude then longitude.
        /// entityInfo maps each reference back to its tile, and latitudeReferences tells which axis
        /// a reference carries.
        /// </summary>
        private List<OPCUAViewModel.OPCUAEntityReference> entities = new List<OPCUAViewModel.OPCUAEntityReference>();
        private Dictionary<OPCUAEntityReference, TileInfo> entityInfo = new Dictionary<OPCUAEntityReference, TileInfo>();
        private List<OPCUAEntityReference> latitudeReferences = new List<OPCUAEntityReference>();

        /// <summary>
        /// One observer per entity reference, each watching for a MonitoredItemViewModel.
        /// monitoredItemObservers keeps at most one DataValue observer per reference, because
        /// UpdateMonitoredItemObserver disposes the old one before adding a new one.
        /// </summary>
        private List<PropertyObserver<OPCUAEntityReference>> entityObservers = new List<PropertyObserver<OPCUAEntityReference>>();
        private Dictionary<OPCUAEntityReference, PropertyObserver<MonitoredItemViewModel>> monitoredItemObservers = new Dictionary<OPCUAEntityReference, PropertyObserver<MonitoredItemViewModel>>();
        /// <summary>
        /// Keys are the tile Url followed by "|lat" or "|lon", so a tile has at most two pending
        /// entries.
        /// </summary>
        private Dictionary<string, PushedMapData> valueCache = new Dictionary<string, PushedMapData>();
        /// <summary>
        /// Guards the observer collections and the iteration over entities, which LoadEntities,
        /// UpdateMonitoredItemObserver and OnDispose reach from different paths.
        /// </summary>
        private object bigLock = new object();
        /// <summary>
        /// Set at the start of loading, not at the end, so LoadEntities runs only once even when a
        /// dispose cuts its loop short.
        /// </summary>
        private bool entityFullyLoaded = false;
        private readonly IClientProxy _client;
        private readonly List<TileInfo> _values;
        private readonly string _sessionName;
        private readonly string _mapId;
        /// <summary>
        /// Starts at DateTime.MinValue, so IsAlive is false until KeepAlive is first called.
        /// </summary>
        private DateTime lastKeepAlive;
        static readonly TimeSpan keepAliveExpiration = TimeSpan.FromSeconds(30);

        private bool disposing = false;
        public MapData(string id, List<TileInfo> list, IClientProxy client, string sessionName) : base()
        {
            _mapId = id;
            _client = client;
            _values = list;
            _sessionName = sessionName;
            // Entity loading is left to IdleExecution rather than done in the constructor.
            PromoteIdleExecution(1,false);
        }

        public void KeepAlive() {
            lastKeepAlive = DateTime.UtcNow;
        }

        public bool IsAlive()
        {
            // For example, a KeepAlive at time t makes IsAlive true at t+29s and false at t+31s.
            return (DateTime.UtcNow - lastKeepAlive) < keepAliveExpiration;
        }

        /// <summary>
        /// Does nothing once OnDispose has set disposing; after the first run, LoadEntities returns
        /// immediately and only the cache drain remains.
        /// </summary>
        protected override void IdleExecution()
        {
            if (disposing)
            {
                return;
            }
            base.IdleExecution();
            LoadEntities();

            // The cache dictionary is swapped by no code here, so locking the snapshot reference
            // locks the same object that CacheReading locks; draining under that lock means a
            // reading that arrives mid-copy waits and goes into the next batch instead of being
            // lost by Clear.
            var cachesnapshot = valueCache;
            var fsnapshot = new List<PushedMapData>();
            bool lockTaken = false; try
            {
                Monitor.Enter(cachesnapshot, ref lockTaken);
                foreach (var i in valueCache)
                {
                    fsnapshot.Add(i.Value);
                }
                valueCache.Clear();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(cachesnapshot);
            }
            // Idle runs with nothing cached send no message.
            if (fsnapshot.Count > 0)
            {
                _client.SendAsync("mapvalues", _mapId, fsnapshot);
            }
        }

        void CacheReading(DataValue dataValue, TileInfo tile, bool islat = false)
        {
            if (dataValue == null) { return; }
            if (!StatusCode.IsGood(dataValue.StatusCode) && dataValue.StatusCode != StatusCodes.UncertainLastUsableValue) { return; }
            try
            {
                double value = Convert.ToDouble(dataValue.Value);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(valueCache, ref lockTaken);

                    // One entry is kept per tile Url and axis: a newer reading of the same axis
                    // replaces the older one, so each batch carries the latest latitude and
                    // longitude of a tile.
                    string key = tile.Url + (islat ? "|lat" : "|lon");
                    // Removing and then adding acts as an overwrite, so only the newest reading
                    // per key reaches the next batch.
                    if (valueCache.ContainsKey(key))
                    {
                        valueCache.Remove(key);
                    }
                    valueCache.Add(key, new PushedMapData
                    {
                        screenUri = tile.Url,
                        islat = islat,
                        value = value
                    });
                } finally {if (lockTaken) Monitor.Exit(valueCache);} 
            }
            catch
            {
                return;
            }
            // Reached only after a value was stored, so each accepted reading asks for a drain
            // after CacheDelay.
            PromoteIdleExecution(PlatformComponents.CacheDelay, false);
        }

        void LoadEntities()
        {
            //For performance, we start by gathering info about all OPCUA entities to monitor
            if (entityFullyLoaded) { return; }
            entityFullyLoaded = true;
            foreach (var i in _values)
            {
                if (disposing) { return; }
                // FromXml is expected to return null for a tag it cannot parse; that case skips
                // the tile below.
                OPCUAViewModel.OPCUAEntityReference latEntity = Utilities.XmlHelper.FromXml<OPCUAViewModel.OPCUAEntityReference>(i.LatTag);
                OPCUAViewModel.OPCUAEntityReference lonEntity = Utilities.XmlHelper.FromXml<OPCUAViewModel.OPCUAEntityReference>(i.LonTag);
                // A tile with either tag missing gets neither reference, which keeps the latitude
                // and longitude lists paired.
                if (latEntity == null || lonEntity == null) { continue; }

                entities.Add(latEntity);
                entityInfo.Add(latEntity, i);
                latitudeReferences.Add(latEntity);
                entities.Add(lonEntity);
                entityInfo.Add(lonEntity, i);
            }

            //Monitor data values of OPCUA reference on property changes and set current entity
            lock (bigLock)
            {
                // The observer is created before Resolve and SetInUse, so a MonitoredItemViewModel
                // that appears as a result of those calls reaches the handler. Any exception is
                // swallowed per reference, so one failing reference does not stop the rest.
                entities.ForEach(reference =>
                {
                    var observer = new PropertyObserver<OPCUAEntityReference>(reference)
                                    .RegisterHandler(entity => entity.MonitoredItemViewModel, entity => UpdateMonitoredItemObserver(entity));

                    entityObservers.Add(observer);
                    try
                    {
                        reference.Resolve(_sessionName, PlatformComponents.GetProjectDocument());
                        reference.SetInUse(this, true);
                    } catch (Exception)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Called from OnDispose while bigLock is held.
        /// </summary>
        private void ClearObservers()
        {
            //Clear data value observers, if any
            entityObservers.ForEach(observer => observer.Dispose());
            entityObservers.Clear();
            monitoredItemObservers.Values.ToList().ForEach(observer => observer.Dispose());
            monitoredItemObservers.Clear();
        }

        private void UpdateMonitoredItemObserver(OPCUAEntityReference reference)
        {
            // Returns when a reference has no monitored item, as happens when the property is
            // cleared.
            if (reference?.MonitoredItemViewModel == null)
            {
                return;
            }

            lock (bigLock)
            {
                if (monitoredItemObservers.ContainsKey(reference))
                {
                    monitoredItemObservers[reference].Dispose();
                    monitoredItemObservers.Remove(reference);
                }
            }

            PropertyObserver<MonitoredItemViewModel> NewObserver = new PropertyObserver<MonitoredItemViewModel>(reference.MonitoredItemViewModel);
            lock (bigLock)
            {
                monitoredItemObservers.Add(reference, NewObserver);
            }
            // The current value is read both before and after the handler is registered, so a
            // change that lands in between is not lost. A duplicate reading is harmless because
            // the cache overwrites by key.
            CacheReading(reference.MonitoredItemViewModel.DataValue, entityInfo[reference], latitudeReferences.Contains(reference));
            NewObserver.RegisterHandler(monitoredItem => monitoredItem.DataValue, monitoredItem => CacheReading(monitoredItem.DataValue, entityInfo[reference], latitudeReferences.Contains(reference)));
            CacheReading(reference.MonitoredItemViewModel.DataValue, entityInfo[reference], latitudeReferences.Contains(reference));
        }

        #region IEntityReference Members

        /// <summary>
        /// Every IEntityReference member here returns null. MapData is used as an entity reference
        /// only as the owner passed to SetInUse.
        /// </summary>
        public ImageSource CollapsedImageSource
        {
            get { return null; }
        }

        public ImageSource ExpandedImageSource
        {
            get { return null; }
        }

        public ContextMenu contextMenu
        {
            get { return null; }
        }

        public object Tooltip
        {
            get { return null; }
        }

        public object ContainedObject
        {
            get { return null; }
        }

        public object EntityParent
        {
            get { return null; }
        }

        public string TypeDefinitionString
        {
            get { return null; }
        }
        #endregion

        /// <summary>
        /// disposing is set under bigLock so that LoadEntities and IdleExecution stop. Entities are
        /// copied only if loading began, and SetInUse(false) runs on the copy after the lock is
        /// released.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            List<OPCUAEntityReference> previousentities = null;

            lock (bigLock)
            {
                disposing = true;
                if (entityFullyLoaded)
                {
                    previousentities = new List<OPCUAEntityReference>(entities);
                    entities.Clear();
                    entityInfo.Clear();
                    latitudeReferences.Clear();
                }
                ClearObservers();
            }

            if (previousentities != null)
            {
                previousentities.ForEach(reference => reference.SetInUse(this, false));
            }
        }
    }
}
