using System;
using System.Collections.Generic;
using Opc.Ua;

namespace DriverBaseInterfaces
{
    /// <summary>State of a driver's communication with its devices.</summary>
    public enum ComunicationState
    {
        Stopped = 0,
        Running,
        Faulted,
    }

    /// <summary>
    /// A communication driver: a plug-in of the server, loaded from the driver list, that links
    /// tags to device addresses. The server initializes it with the project's connection string,
    /// gives it the tags it serves, writes values and calls methods through it, and listens to
    /// its value changes and events.
    /// </summary>
    public interface ICommunicationDriver
    {
        /// <summary>Name the driver is known by inside the product (its internal drivers are not
        /// counted against the licence).</summary>
        string GetInternalName();
        /// <summary>Name of the driver in the driver list and in dynamic addresses ("[name]/...").</summary>
        string GetDriverName();
        /// <summary>Tells the driver the file it was loaded from.</summary>
        void SetAssemblyName(string assemblyPath);

        /// <summary>Loads the driver's settings from the project database; false when the driver
        /// has nothing to run.</summary>
        bool Init(string connectionString);
        void Terminate();
        ComunicationState State { get; }

        bool CanCreateDynamicAddress(string address, NodeId dataType, string symbolName, int pollingTime);
        void AddDynamics(List<TagDefinition> tags);
        void InUseDynamics(List<TagDefinition> tags, bool inUse);
        /// <summary>Nodes whose value changes the driver wants to receive.</summary>
        List<NodeId> GetObservingNodes();
        /// <summary>Gives the driver the new value of a node it observes.</summary>
        void UpdateObservedTag(NodeId nodeId, DataValue value);

        /// <summary>Writes a value of a tag to its device; the driver may change the value.</summary>
        uint OnWriteTag(TagDefinition tag, ref object value);
        uint OnMethodCall(TagDefinition method, IList<object> inputArguments, IList<object> outputArguments);
        uint OnReadValues(string input, List<object> outputArguments);
        uint OnWriteValues(string input, List<object> outputArguments);

        uint OnResetDiagnostic();
        uint OnSuspendDiagnostic();
        uint OnResumeDiagnostic();
        void SetDiagnosticFolder(string folder, ushort namespaceIndex);
        List<StatisicTag> GetDriverDiagVar();
        List<string> GetChannelsNames();
        List<StatisicTag> GetChannelDiagVar();
        List<string> GetStationsNames();
        List<StatisicTag> GetStationDiagVar();

        /// <summary>Raised before and after the driver changes tag values.</summary>
        event EventHandler<ChangedTagArgs> TagChanging;
        event EventHandler<ChangedTagArgs> TagChanged;
        event EventHandler<SystemEventArgs> SystemEvent;
        event EventHandler<AuditEventArgs> AudiEvent;
        /// <summary>Asks the server for the members of an object node.</summary>
        event EventHandler<TagPrototypeArgs> TagPrototypeQuery;
    }

    /// <summary>A driver whose settings may be protected by the project's protection code.</summary>
    public interface ICommunicationDriver2 : ICommunicationDriver
    {
        bool Init(string connectionString, bool isProtected, Guid protectionCode);
        event EventHandler<ComunicationStateArgs> StateChanged;
    }

    /// <summary>A driver that also logs to the historian database.</summary>
    public interface ICommunicationDriver3 : ICommunicationDriver2
    {
        bool Init(string connectionString, string historianConnectionString, bool isProtected, Guid protectionCode);
    }

    /// <summary>Thrown by a driver whose licence option is missing.</summary>
    public class LicenseOptionMissingException : Exception
    {
        public LicenseOptionMissingException(string message) : base(message) { }
    }
}
