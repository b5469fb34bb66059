// Stand-in for the OPC UA .NET stack (client side): endpoints as a client configures them, the
// discovery client that asks a server for its endpoints, and the node objects
// a client reads (Node, VariableNode, ObjectNode, MethodNode).
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
    public class EndpointConfiguration
    {
        public int OperationTimeout { get; set; } = 120000;
        public int MaxMessageSize { get; set; } = 4194304;

        public static EndpointConfiguration Create() => new EndpointConfiguration();

        public static EndpointConfiguration Create(ApplicationConfiguration configuration)
        {
            var endpointConfiguration = new EndpointConfiguration();
            if (configuration?.TransportQuotas != null)
            {
                endpointConfiguration.OperationTimeout = configuration.TransportQuotas.OperationTimeout;
                endpointConfiguration.MaxMessageSize = configuration.TransportQuotas.MaxMessageSize;
            }
            return endpointConfiguration;
        }
    }

    public class ConfiguredEndpointCollection : List<ConfiguredEndpoint> { }

    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint(ConfiguredEndpointCollection collection, EndpointDescription description)
            : this(collection, description, null) { }

        public ConfiguredEndpoint(ConfiguredEndpointCollection collection, EndpointDescription description, EndpointConfiguration configuration)
        {
            Collection = collection;
            Description = description ?? throw new ArgumentNullException(nameof(description));
            Configuration = configuration ?? EndpointConfiguration.Create();
        }

        public ConfiguredEndpointCollection Collection { get; }
        public EndpointDescription Description { get; }
        public EndpointConfiguration Configuration { get; }
        public bool UpdateBeforeConnect { get; set; }
        public Uri EndpointUrl => new Uri(Description.EndpointUrl);

        public override string ToString() => Description.EndpointUrl;
    }

    /// <summary>Asks the server at a URL for its endpoints.</summary>
    public class DiscoveryClient : IDisposable
    {
        private readonly Uri url;
        private readonly EndpointConfiguration configuration;
        private ClientChannel channel;

        private DiscoveryClient(Uri url, EndpointConfiguration configuration)
        {
            this.url = url;
            this.configuration = configuration ?? EndpointConfiguration.Create();
        }

        public static DiscoveryClient Create(Uri discoveryUrl) => new DiscoveryClient(discoveryUrl, null);
        public static DiscoveryClient Create(Uri discoveryUrl, EndpointConfiguration configuration) => new DiscoveryClient(discoveryUrl, configuration);

        public Uri Endpoint => url;

        private ClientChannel Channel
        {
            get
            {
                if (channel == null || !channel.IsOpen)
                    channel = new ClientChannel(url.ToString(), configuration.OperationTimeout) { OperationTimeout = configuration.OperationTimeout };
                return channel;
            }
        }

        /// <summary>The server's endpoints; BadNotConnected when nothing listens at the URL.</summary>
        public EndpointDescriptionCollection GetEndpoints(StringCollection profileUris)
        {
            return (EndpointDescriptionCollection)Channel.Call("GetEndpoints")[0] ?? new EndpointDescriptionCollection();
        }

        public void Close()
        {
            channel?.Dispose();
            channel = null;
        }

        public void Dispose() => Close();
    }

    /// <summary>A node's attributes as a client read them.</summary>
    public class Node
    {
        public ExpandedNodeId NodeId { get; set; }
        public NodeClass NodeClass { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public LocalizedText Description { get; set; }
        public uint WriteMask { get; set; }
        public uint UserWriteMask { get; set; }

        public override string ToString() => DisplayName?.Text ?? BrowseName?.Name ?? NodeId?.ToString();
    }

    public class VariableNode : Node
    {
        public NodeId DataType { get; set; }
        public int ValueRank { get; set; }
        public UInt32Collection ArrayDimensions { get; set; }
        public byte AccessLevel { get; set; }
        public byte UserAccessLevel { get; set; }
        public double MinimumSamplingInterval { get; set; }
        public bool Historizing { get; set; }
        public Variant Value { get; set; }
    }

    public class ObjectNode : Node
    {
        public byte EventNotifier { get; set; }
    }

    public class MethodNode : Node
    {
        public bool Executable { get; set; }
        public bool UserExecutable { get; set; }
    }

    public class ViewNode : Node
    {
        public byte EventNotifier { get; set; }
        public bool ContainsNoLoops { get; set; }
    }
}
