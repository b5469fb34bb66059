using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DriverBaseInterfaces;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using Opc.Ua;

namespace IpDrivers.Tests
{
    /// <summary>
    /// A driver run behind its licence check: its settings are stored in a project file, then
    /// loaded and its channels started as CommunicationDriver.Init does after the check.
    /// </summary>
    public sealed class DriverRun : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly string file = Path.Combine(Path.GetTempPath(), "ipdrivers-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly List<ChangedTagArgs> changes = new List<ChangedTagArgs>();

        public DriverRun(CommunicationDriver driver, Action<UnitOfWork> store = null)
        {
            Driver = driver;
            driver.TagChanged += (sender, e) =>
            {
                lock (changes)
                {
                    changes.Add(e);
                    Monitor.PulseAll(changes);
                }
            };
            if (store == null)
                return;
            using (IDataLayer idl = XpoDefault.GetDataLayer(Connection, AutoCreateOption.DatabaseAndSchema))
            using (var uow = new UnitOfWork(idl))
            {
                store(uow);
                uow.CommitChanges();
            }
        }

        public CommunicationDriver Driver { get; }

        public string Connection => InMemoryDataStore.GetConnectionString(file);

        public void Start()
        {
            using (IDataLayer idl = XpoDefault.GetDataLayer(Connection, AutoCreateOption.DatabaseAndSchema))
                Driver.LoadDriverSettings(idl);
            foreach (Channel channel in Driver.Channels)
                channel.Startup();
        }

        /// <summary>The first value of the node that matches, within 10 s (it is taken from the values received).</summary>
        public DataValue Next(string node, Func<DataValue, bool> match)
        {
            DateTime end = DateTime.UtcNow + Wait;
            lock (changes)
            {
                while (true)
                {
                    ChangedTagArgs found = changes.FirstOrDefault(c => c.NodeId == new NodeId(node, 2) && match(c.DataValues[0]));
                    if (found != null)
                    {
                        changes.Remove(found);
                        return found.DataValues[0];
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(changes, left))
                        throw new TimeoutException("no matching value of " + node);
                }
            }
        }

        public uint Write(string node, object value)
        {
            return Driver.OnWriteTag(new TagDefinition { NodeId = new NodeId(node, 2) }, ref value);
        }

        public static TagDefinition Tag(string node, uint dataType, string settings, uint arrayDimension = 0) => new TagDefinition
        {
            NodeId = new NodeId(node, 2),
            DataType = new NodeId(dataType, 0),
            ArrayDimension = arrayDimension,
            DynamicSettings = settings
        };

        /// <summary>Opens the channel, reads the job once and closes the channel: the read's code.</summary>
        public static DriverErrorCodes ReadOnce(Channel channel, CommJob job)
        {
            try
            {
                Xunit.Assert.True(channel.DeviceOpen());
                byte[] data;
                return channel.ReadJob(job, out data);
            }
            finally
            {
                channel.DeviceClose();
            }
        }

        public static int FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        public void Dispose()
        {
            Driver.Terminate();
            File.Delete(file);
        }
    }
}
