using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DriverBaseInterfaces;
using DriverCodeBase.Enumerators;
using Opc.Ua;

namespace DriverCodeBase
{
    /// <summary>
    /// Base of every communication driver, the object the server loads from its driver list.
    /// Init reads the driver's settings from the project database (the driver's
    /// LoadDriverSettings), which makes its channels and their stations; AddDynamics hands each
    /// tag to the station its dynamic settings name and starts polling; OnWriteTag writes through
    /// the tag's station and channel; read values come back as TagChanged.
    /// </summary>
    public abstract class CommunicationDriver : ICommunicationDriver2, IDisposable
    {
        private readonly List<Channel> channels = new List<Channel>();
        private string assemblyName;
        private ComunicationState state = ComunicationState.Stopped;

        protected CommunicationDriver()
        {
        }

        public event EventHandler<ChangedTagArgs> TagChanging;
        public event EventHandler<ChangedTagArgs> TagChanged;
        public event EventHandler<SystemEventArgs> SystemEvent;
        public event EventHandler<AuditEventArgs> AudiEvent;
        public event EventHandler<TagPrototypeArgs> TagPrototypeQuery;
        public event EventHandler<ComunicationStateArgs> StateChanged;

        /// <summary>The settings row loaded last (null with default settings).</summary>
        public DriverSettings Settings { get; private set; }

        public string SettingPath { get; private set; }

        public bool IsProtected { get; private set; }

        public Guid ProtectionCode { get; private set; }

        public string DiagnosticFolder { get; private set; }

        public ushort DiagnosticNamespaceIndex { get; private set; }

        public List<Channel> Channels
        {
            get { lock (channels) return new List<Channel>(channels); }
        }

        public ComunicationState State
        {
            get { return state; }
            protected set
            {
                if (state == value)
                    return;
                var args = new ComunicationStateArgs { OldState = state, NewState = value };
                state = value;
                StateChanged?.Invoke(this, args);
            }
        }

        #region Settings

        public abstract bool LoadDriverSettings(IDataLayer idl);

        /// <summary>Makes the channels and stations of the settings (the old ones are shut down).</summary>
        public virtual void LoadDriverSettings(DriverSettings settings)
        {
            StopChannels();
            Settings = settings;
            var created = new List<Channel>();
            foreach (ChannelSettings channelSettings in settings.ChannelSettings)
            {
                Channel channel = CreateChannel(channelSettings);
                foreach (StationSettings stationSettings in channelSettings.StationSettings)
                    channel.AddStation(CreateStation(stationSettings));
                created.Add(channel);
            }
            lock (channels)
                channels.AddRange(created);
        }

        /// <summary>Runs the driver with no channel.</summary>
        public virtual void LoadDefaultSettings()
        {
            StopChannels();
            Settings = null;
        }

        public abstract void SaveDriverSettings(IDataLayer idl);

        /// <summary>
        /// The row to save: the base row holds nothing to copy besides its channels, which are
        /// saved with their own rows; a driver's override calls it before checking the row's type.
        /// </summary>
        public virtual void SaveDriverSettings(DriverSettings settings)
        {
        }

        public virtual List<ChangeTag> LoadChangeSettings(IDataLayer idl)
        {
            return new List<ChangeTag>();
        }

        public abstract Channel CreateChannel(ChannelSettings settings);

        public abstract Station CreateStation(StationSettings settings);

        public abstract Tag CreateTag(TagDefinition tagtoAdd);

        public abstract Tag CreateTag(TagDefinition tagtoAdd, uint byteoffset, uint bitoffset);

        public abstract TagSettings CreateTagSettings(Session session, Tag tag);

        /// <summary>Whether the tags of a prototype may get settings of their own.</summary>
        public virtual bool IsPrototypeSplitEnabled()
        {
            return false;
        }

        #endregion

        #region Life cycle

        public bool Init(string connectionString)
        {
            return Init(connectionString, false, Guid.Empty);
        }

        /// <summary>
        /// Loads the settings from the database strSettingPath names and starts the channels;
        /// false when the driver has no channel to run.
        /// </summary>
        public virtual bool Init(string strSettingPath, bool isProtected, Guid protectionCode)
        {
            SettingPath = strSettingPath;
            IsProtected = isProtected;
            ProtectionCode = protectionCode;
            bool loaded;
            using (IDataLayer idl = XpoDefault.GetDataLayer(strSettingPath, AutoCreateOption.DatabaseAndSchema))
                loaded = LoadDriverSettings(idl);
            if (!loaded || Channels.Count == 0)
                return false;
            foreach (Channel channel in Channels)
                channel.Startup();
            State = ComunicationState.Running;
            return true;
        }

        public virtual void Terminate()
        {
            StopChannels();
            State = ComunicationState.Stopped;
        }

        public void Dispose()
        {
            Terminate();
        }

        private void StopChannels()
        {
            List<Channel> stopped;
            lock (channels)
            {
                stopped = new List<Channel>(channels);
                channels.Clear();
            }
            foreach (Channel channel in stopped)
                channel.Shutdown();
        }

        public void SetAssemblyName(string assemblyPath)
        {
            assemblyName = assemblyPath;
        }

        /// <summary>The driver's assembly name: its file name without extension.</summary>
        public virtual string GetDriverName()
        {
            return string.IsNullOrEmpty(assemblyName) ? GetType().Assembly.GetName().Name : Path.GetFileNameWithoutExtension(assemblyName);
        }

        public virtual string GetInternalName()
        {
            return GetDriverName();
        }

        public IEnumerable<Station> GetChannelStations(Channel channel)
        {
            return channel.Stations;
        }

        #endregion

        #region Tags

        /// <summary>The station a tag's dynamic settings (or its address) name, or null.</summary>
        public virtual Station FindStation(TagDefinition tag, out LinkType linkType)
        {
            var settings = new DynTagSettings();
            linkType = LinkType.Input;
            if (!settings.TryParse(DynTagSettings.SettingsOf(tag)))
                return null;
            linkType = settings.TagLinkType;
            return Channels.SelectMany(c => c.Stations).FirstOrDefault(s => string.Equals(s.Name, settings.Station, StringComparison.OrdinalIgnoreCase));
        }

        public virtual bool CanCreateDynamicAddress(string address, NodeId dataType, string symbolName, int pollingTime)
        {
            LinkType linkType;
            return FindStation(new TagDefinition { Address = address, DataType = dataType, SymbolName = symbolName }, out linkType) != null;
        }

        /// <summary>
        /// Gives each tag to the station its settings name (tags naming none are reported and
        /// left out); the stations' jobs are rebuilt and polled from then on. A driver with
        /// settings of its own (CreateDynTagSettings) first leaves out, with a system event, each
        /// tag whose settings do not parse or do not pass ValidateDynTagSettings.
        /// </summary>
        public virtual void AddDynamics(List<TagDefinition> tags)
        {
            var byStation = new Dictionary<Station, List<Tag>>();
            foreach (TagDefinition definition in LinkableTags(tags))
            {
                LinkType linkType;
                Station station = FindStation(definition, out linkType);
                if (station == null)
                {
                    OnSystemEvent(definition.NodeId, string.Format(Properties.Resources.ErrorTagWithoutStation, definition.NodeId, definition.DynamicSettings ?? definition.Address), EventSeverity.Medium);
                    continue;
                }
                Tag tag = station.CreateTag(definition);
                tag.LinkType = linkType;
                if (!byStation.ContainsKey(station))
                    byStation[station] = new List<Tag>();
                byStation[station].Add(tag);
            }
            foreach (var pair in byStation)
                pair.Key.AddTags(pair.Value);
        }

        /// <summary>
        /// The driver's own settings of a tag, which AddDynamics parses and checks before linking
        /// the tag; the base has none (null) and links every tag.
        /// </summary>
        protected virtual DynTagSettings CreateDynTagSettings()
        {
            return null;
        }

        /// <summary>The reason a tag whose settings parsed cannot be linked as they say, or null.</summary>
        protected virtual string ValidateDynTagSettings(DynTagSettings settings, TagDefinition tag)
        {
            return null;
        }

        /// <summary>
        /// The tags AddDynamics links: with no settings of the driver's own, tags itself; else each
        /// tag whose settings parse and pass ValidateDynTagSettings, the others reported.
        /// </summary>
        private List<TagDefinition> LinkableTags(List<TagDefinition> tags)
        {
            if (CreateDynTagSettings() == null)
                return tags;
            var linked = new List<TagDefinition>();
            foreach (TagDefinition tag in tags)
            {
                string text = DynTagSettings.SettingsOf(tag);
                DynTagSettings settings = CreateDynTagSettings();
                string error = settings.TryParse(text) ? ValidateDynTagSettings(settings, tag) : string.Format(Properties.Resources.ErrorTagWithoutStation, tag.NodeId, text);
                if (error == null)
                    linked.Add(tag);
                else
                    OnSystemEvent(tag.NodeId, error, EventSeverity.Medium);
            }
            return linked;
        }

        public virtual void InUseDynamics(List<TagDefinition> tags, bool inUse)
        {
            var nodes = new HashSet<NodeId>(tags.Select(t => t.NodeId));
            foreach (Tag tag in AllTags().Where(t => nodes.Contains(t.TagNode.NodeId)))
                tag.InUse = inUse;
        }

        public virtual List<NodeId> GetObservingNodes()
        {
            return new List<NodeId>();
        }

        /// <summary>The new value of an observed node; the base observes none.</summary>
        public virtual void UpdateObservedTag(NodeId nodeId, DataValue value)
        {
        }

        protected IEnumerable<Tag> AllTags()
        {
            return Channels.SelectMany(c => c.Stations).SelectMany(s => s.Tags);
        }

        /// <summary>
        /// Writes the value to each tag of the node through its station's channel. A tag linked
        /// as Input or ReadOnly is not written (BadNotWritable); a failed write gives the quality
        /// of its error code.
        /// </summary>
        public virtual uint OnWriteTag(TagDefinition tag, ref object value)
        {
            List<Tag> targets = AllTags().Where(t => t.TagNode.NodeId == tag.NodeId).ToList();
            if (targets.Count == 0)
                return StatusCodes.BadNodeIdUnknown;
            uint result = StatusCodes.Good;
            foreach (Tag target in targets)
            {
                if (target.LinkType == LinkType.Input || target.LinkType == LinkType.ReadOnly)
                {
                    result = StatusCodes.BadNotWritable;
                    continue;
                }
                CommJob job = target.Station.CreateJob(target);
                job.IsWrite = true;
                job.WriteValue = value;
                DriverErrorCodes code = target.Station.Channel.ExecuteWrite(job);
                if (code != DriverErrorCodes.NoError)
                {
                    string error;
                    GetDriverErrorInfo((int)code, out result, out error);
                }
            }
            return result;
        }

        public virtual uint OnMethodCall(TagDefinition method, IList<object> inputArguments, IList<object> outputArguments)
        {
            return StatusCodes.BadNotSupported;
        }

        public virtual uint OnReadValues(string input, List<object> outputArguments)
        {
            return StatusCodes.BadNotSupported;
        }

        public virtual uint OnWriteValues(string input, List<object> outputArguments)
        {
            return StatusCodes.BadNotSupported;
        }

        /// <summary>Reports a tag's new value to the server.</summary>
        public void RaiseTagChanged(Tag tag)
        {
            var args = new ChangedTagArgs { NodeId = tag.TagNode.NodeId };
            args.DataValues.Add(tag.Value);
            TagChanging?.Invoke(this, args);
            TagChanged?.Invoke(this, args);
        }

        #endregion

        #region Errors and events

        /// <summary>
        /// Quality and text of an error code: Good for NoError, BadNotSupported for NotSupported,
        /// BadCommunicationError for every other code. Drivers map their own codes after this.
        /// </summary>
        public virtual void GetDriverErrorInfo(int errorcode, out uint quality, out string error)
        {
            var code = (DriverErrorCodes)errorcode;
            if (code == DriverErrorCodes.NoError)
            {
                quality = StatusCodes.Good;
                error = string.Empty;
                return;
            }
            quality = code == DriverErrorCodes.NotSupported ? StatusCodes.BadNotSupported : StatusCodes.BadCommunicationError;
            error = string.Format(Properties.Resources.DriverErrorText, errorcode, Enum.IsDefined(typeof(DriverErrorCodes), code) ? code.ToString() : string.Empty);
        }

        public void OnSystemEvent(NodeId sourceNode, string message, EventSeverity severity)
        {
            SystemEvent?.Invoke(this, new SystemEventArgs
            {
                sourceNode = sourceNode,
                sourceName = GetDriverName(),
                EventName = message,
                severity = severity,
                time = DateTime.UtcNow
            });
        }

        #endregion

        #region Diagnostics

        public virtual uint OnResetDiagnostic()
        {
            return StatusCodes.Good;
        }

        public virtual uint OnSuspendDiagnostic()
        {
            return StatusCodes.Good;
        }

        public virtual uint OnResumeDiagnostic()
        {
            return StatusCodes.Good;
        }

        public void SetDiagnosticFolder(string folder, ushort namespaceIndex)
        {
            DiagnosticFolder = folder;
            DiagnosticNamespaceIndex = namespaceIndex;
        }

        public virtual List<StatisicTag> GetDriverDiagVar()
        {
            return new List<StatisicTag>();
        }

        public List<string> GetChannelsNames()
        {
            return Channels.Select(c => c.Name).ToList();
        }

        public virtual List<StatisicTag> GetChannelDiagVar()
        {
            return new List<StatisicTag>();
        }

        public List<string> GetStationsNames()
        {
            return Channels.SelectMany(c => c.Stations).Select(s => s.Name).ToList();
        }

        public virtual List<StatisicTag> GetStationDiagVar()
        {
            return new List<StatisicTag>();
        }

        #endregion
    }
}
