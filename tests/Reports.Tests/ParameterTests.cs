using System;
using System.Threading;
using Opc.Ua;
using Platform.Tests;
using Platform.Tests.OpcUa;
using OPCUAViewModel;
using ReportParameters;
using Xunit;

namespace Reports.Tests
{
    /// <summary>Report parameters bound to the tags of a server on this machine.</summary>
    public class ParameterTests
    {
        [Fact]
        public void BoundParametersBecomeReadyOnceEachHasAGoodValueAndAreReleasedAfter()
        {
            using (TestServer server = new TestServer("ParamApp"))
            {
                server.ServiceLevel = 200;
                OPCUAEntityReference owner = new OPCUAEntityReference(null, "ParamApp", server.Url, "Report", null, "Report", null, null, true);
                ParameterCollection parameters = new ParameterCollection
                {
                    new Parameter { Name = "Level", Type = ParameterType.Integer, TagRef = Tag(server, "ParamApp", VariableIds.Server_ServiceLevel) },
                    new Parameter { Name = "Product", Type = ParameterType.String, TagRef = Tag(server, "ParamApp", VariableIds.Server_ServerStatus_BuildInfo_ProductName) },
                    new Parameter { Name = "Fixed", Type = ParameterType.String, Value = "kept" }
                };
                int readyCount = 0;
                parameters.Ready += (sender, e) => Interlocked.Increment(ref readyCount);

                parameters.PrepareExecution("paramSession", owner, null);

                Assert.True(TestSupport.WaitFor(() => readyCount == 1));
                Assert.True(parameters.IsReady);
                Assert.Equal((byte)200, parameters["Level"].Value);
                Assert.False(string.IsNullOrEmpty((string)parameters["Product"].Value));
                Assert.Equal("kept", parameters["Fixed"].Value);
                MonitoredItemViewModel level = parameters["Level"].TagRef.MonitoredItemViewModel;
                Assert.True(level.IsEnabled);

                // Released: with no user left the session stops monitoring the tags.
                parameters.TerminateExecution(owner);
                Assert.True(TestSupport.WaitFor(() => !level.IsEnabled));
                Assert.Empty(level.EntityReferences);
            }
        }

        [Fact]
        public void AParameterWhoseTagGivesNoGoodValueKeepsTheRunFromBeingReady()
        {
            using (TestServer server = new TestServer("MissingApp"))
            {
                OPCUAEntityReference owner = new OPCUAEntityReference(null, "MissingApp", server.Url, "Report", null, "Report", null, null, true);
                ParameterCollection parameters = new ParameterCollection
                {
                    new Parameter { Name = "Level", Type = ParameterType.Integer, TagRef = Tag(server, "MissingApp", VariableIds.Server_ServiceLevel) },
                    new Parameter { Name = "Missing", Type = ParameterType.Integer, TagRef = Tag(server, "MissingApp", new NodeId("Missing.Tag", 2)) }
                };

                parameters.PrepareExecution("missingSession", owner, null);

                Assert.True(TestSupport.WaitFor(() => parameters["Level"].Value != null));
                Thread.Sleep(2000);
                Assert.False(parameters.IsReady);
                Assert.Null(parameters["Missing"].Value);
                parameters.TerminateExecution(owner);
            }
        }

        public static OPCUAEntityReference Tag(TestServer server, string application, NodeId node)
        {
            return new OPCUAEntityReference("127.0.0.1", application, server.Url, null, node, node.ToString(), null, null, true);
        }
    }
}
