using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using DocumentManager.ComponentService;
using Opc.Ua;
using OPCUAUtilities;
using UFInterfaces;
using ViewModelLib;

namespace OPCUAViewModel
{
    /// <summary>
    /// A saved reference to a server node (a tag, a method, a data source): where it lives (host,
    /// application, endpoint), how it is named, and, once resolved against a session, its node
    /// view model and, while in use, its monitored item. Both are reported through
    /// PropertyChanged as the connection finds them.
    /// </summary>
    [DataContract(Name = "OPCUAEntityReference", Namespace = "http://zalsabex.com")]
    public class OPCUAEntityReference : INotifyPropertyChanged, IEntityReference
    {
        private static readonly Dictionary<string, DataSinkInterface> DataSinks = new Dictionary<string, DataSinkInterface>();
        private static IDocument DocumentParent;

        [DataMember(Name = "HostName")]
        private string hostName;

        [DataMember(Name = "AppName")]
        private string appName;

        [DataMember(Name = "EndpointUrl")]
        private string endpointUrl;

        [DataMember(Name = "RelativePath")]
        private string relativePath;

        [DataMember(Name = "NodeId")]
        private string nodeIdString;

        [DataMember(Name = "HumanReadable")]
        private string humanReadable;

        [DataMember(Name = "Instance")]
        private string instance;

        [DataMember(Name = "ReadablePath")]
        private string readablePath;

        [DataMember(Name = "IsAbsolute")]
        private bool isAbsolute;

        private RealTimeConnectionManagerViewModel connection;
        private MonitoredItemViewModel monitoredItemViewModel;
        private NodeIdViewModel nodeIdViewModel;

        public event PropertyChangedEventHandler PropertyChanged;

        public OPCUAEntityReference(string hostName, string appName, string endpointUrl, string relativePath, NodeId nodeId, string humanReadable, string instance, string readablePath, bool isAbsolute)
        {
            this.hostName = hostName;
            this.appName = appName;
            this.endpointUrl = endpointUrl;
            this.relativePath = relativePath;
            nodeIdString = NodeId.IsNull(nodeId) ? null : nodeId.ToString();
            this.humanReadable = humanReadable;
            this.instance = instance;
            this.readablePath = readablePath;
            this.isAbsolute = isAbsolute;
        }

        #region Properties

        public string HostName => hostName;

        public string AppName => appName;

        public string EndpointUrl => endpointUrl;

        public string RelativePath => relativePath;

        public string ReadablePath => readablePath;

        public string Instance => instance;

        public string NodeIdString => nodeIdString;

        public NodeId NodeId => string.IsNullOrEmpty(nodeIdString) ? null : new NodeId(nodeIdString);

        public string HumanReadable => humanReadable;

        /// <summary>The readable name without the application it ends with (" (App)" or "/App").</summary>
        public string HumanReadableNoProject
        {
            get
            {
                if (humanReadable == null || string.IsNullOrEmpty(appName))
                    return humanReadable;
                foreach (string suffix in new[] { " (" + appName + ")", "/" + appName })
                {
                    if (humanReadable.EndsWith(suffix, StringComparison.Ordinal))
                        return humanReadable.Substring(0, humanReadable.Length - suffix.Length);
                }
                return humanReadable;
            }
        }

        /// <summary>A relative reference names its item within an instance given when resolved.</summary>
        public bool IsRelative => !isAbsolute;

        /// <summary>
        /// True for a variable kept by a client-side sink other than the system variables' (the
        /// temp variables of the HMI): its value lives in the client session only.
        /// </summary>
        public bool IsLocalVariable => appName != null && appName != SysVariables.SysNames.dataSynkName && GetDataSinkInterface(appName) != null;

        [DataMember] public NodeId ParentNodeId { get; set; }

        [DataMember] public List<string> ParentTypeDefinitionNameList { get; set; }

        [DataMember] public NodeId TypeDefinitionNodeId { get; set; }

        [DataMember] public string TypeDefinitionName { get; set; }

        [DataMember] public string ParentTypeDefinitionName { get; set; }

        /// <summary>True once the connection has found the referenced node.</summary>
        public bool ResolvedItem => nodeIdViewModel != null;

        /// <summary>
        /// True when the reference names a node: its server and the node's path or id (the recipe
        /// executer binds only valid references; their monitored items say whether values came).
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(appName ?? endpointUrl) && !string.IsNullOrEmpty(relativePath ?? nodeIdString);

        /// <summary>The document the reference was resolved for.</summary>
        public IDocument Document { get; private set; }

        public NodeIdViewModel NodeIdViewModel
        {
            get => nodeIdViewModel;
            private set
            {
                if (value == nodeIdViewModel)
                    return;
                nodeIdViewModel = value;
                OnPropertyChanged("NodeIdViewModel");
            }
        }

        public MonitoredItemViewModel MonitoredItemViewModel
        {
            get => monitoredItemViewModel;
            private set
            {
                if (value == monitoredItemViewModel)
                    return;
                monitoredItemViewModel = value;
                OnPropertyChanged("MonitoredItemViewModel");
            }
        }

        public ImageSource CollapsedImageSource => null;

        public ImageSource ExpandedImageSource => null;

        public ContextMenu contextMenu => null;

        public object Tooltip => humanReadable;

        public object ContainedObject => this;

        public object EntityParent => connection;

        public string TypeDefinitionString => null;

        /// <summary>The text the connection knows the item by: its path (or node) within its instance.</summary>
        private string ItemKey => RealTimeConnectionManagerViewModel.GetItemInstanceString(relativePath ?? nodeIdString, instance);

        #endregion

        #region Public methods

        /// <summary>
        /// Finds (or opens) the connection of the session to the reference's server and asks it
        /// for the node. An instance given here is the one a relative reference's item lies in.
        /// </summary>
        public void Resolve(string sessionName, IDocument document, string instanceName = null)
        {
            if (instanceName != null)
                instance = instanceName;
            Document = document ?? DocumentParent;
            RealTimeConnectionManagerViewModel found = RealTimeConnectionManagerViewModel.FindOrCreate(sessionName, hostName, appName, endpointUrl);
            if (found != connection)
            {
                Detach();
                connection = found;
                connection.NodeIdDiscovered += OnNodeIdDiscovered;
                connection.MonitoringItemListchanged += OnMonitoringItemListChanged;
            }
            NodeId node = NodeId;
            if (node != null)
                connection.UpdateNodeMapRequest(instance, relativePath ?? nodeIdString, node);
            TakeKnownModels();
        }

        /// <summary>
        /// Marks the referenced item as used (or no longer used) by the owner on the resolved
        /// connection. Does nothing before Resolve.
        /// </summary>
        public void SetInUse(IEntityReference owner, bool value)
        {
            RealTimeConnectionManagerViewModel current = connection;
            if (current == null)
                return;
            NodeId node = NodeId;
            if (node != null)
                current.SetInUse(node, value, owner);
            else
                current.SetInUse(relativePath, instance, value, owner);
            if (value)
                TakeKnownModels();
        }

        /// <summary>
        /// Rewrites the paths and node by a map of parameter texts to their values (a
        /// parameterised screen), before the reference is resolved.
        /// </summary>
        public void UpdatePathFromMap(Dictionary<string, string> map)
        {
            if (map == null)
                return;
            foreach (KeyValuePair<string, string> entry in map.Where(e => !string.IsNullOrEmpty(e.Key)))
            {
                relativePath = relativePath?.Replace(entry.Key, entry.Value);
                readablePath = readablePath?.Replace(entry.Key, entry.Value);
                nodeIdString = nodeIdString?.Replace(entry.Key, entry.Value);
            }
        }

        #endregion

        #region Data sinks

        public static void SetDocumentParent(IDocument parent)
        {
            DocumentParent = parent;
        }

        /// <summary>
        /// Opens the sink of the client's system variables; it stays until StopDataSinkInterfaces.
        /// </summary>
        public static void StartDataSinkInterfaces()
        {
            lock (DataSinks)
            {
                if (!DataSinks.ContainsKey(SysVariables.SysNames.dataSynkName))
                    DataSinks.Add(SysVariables.SysNames.dataSynkName, new DataSinkInterface(SysVariables.SysNames.dataSynkName));
            }
        }

        public static void StopDataSinkInterfaces()
        {
            lock (DataSinks)
                DataSinks.Clear();
        }

        /// <summary>Opens (or replaces) a sink of the sink's own name.</summary>
        public static void AddDataSinkInterface(DataSinkInterface sink)
        {
            lock (DataSinks)
                DataSinks[sink.Name] = sink;
        }

        /// <summary>The open sink of that name; null when none is open.</summary>
        public static DataSinkInterface GetDataSinkInterface(string name)
        {
            lock (DataSinks)
                return DataSinks.TryGetValue(name, out DataSinkInterface sink) ? sink : null;
        }

        /// <summary>Called once an alias changed; the sinks report nothing to anyone, so there is
        /// nothing to do.</summary>
        public static void RefreshAllDataSinkVariables()
        {
        }

        #endregion

        #region Private methods

        private void TakeKnownModels()
        {
            RealTimeConnectionManagerViewModel current = connection;
            NodeId node = NodeId;
            if (current == null)
                return;
            NodeIdViewModel known = current.GetNodeIdModel(instance, relativePath ?? nodeIdString) ?? (node == null ? null : current.GetNodeIdModel(node));
            if (known != null)
                NodeIdViewModel = known;
            MonitoredItemViewModel monitored = node != null ? current.GetMonitoredItemViewModel(node) : current.GetMonitoredItemViewModel(instance, relativePath);
            if (monitored != null)
                MonitoredItemViewModel = monitored;
        }

        private void Detach()
        {
            if (connection == null)
                return;
            connection.NodeIdDiscovered -= OnNodeIdDiscovered;
            connection.MonitoringItemListchanged -= OnMonitoringItemListChanged;
            connection = null;
        }

        private void OnNodeIdDiscovered(object sender, NodeIdDiscoveredEventArgs e)
        {
            NodeIdViewModel found = e.GetNodeIdViewModel(ItemKey);
            if (found != null)
                NodeIdViewModel = found;
        }

        /// <summary>
        /// New items were monitored: the reference takes its own from the connection, by node or,
        /// without one, by its item text.
        /// </summary>
        private void OnMonitoringItemListChanged(object sender, MonitoreItemListChangedEventArgs e)
        {
            TakeKnownModels();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
