using System;
using System.Collections.Concurrent;
using System.IO;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DriverBaseInterfaces;
using DriverCodeBase;
using Opc.Ua;
using SerialDriverCodeBase;
using Xunit;

namespace SerialDrivers.Tests
{
    /// <summary>A driver with its project database and a device stand-in on a pseudo-terminal pair.</summary>
    public abstract class DriverFixture<TDriver> : IDisposable where TDriver : CommunicationDriver, new()
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "serial-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly BlockingCollection<ChangedTagArgs> changes = new BlockingCollection<ChangedTagArgs>();
        protected readonly PtyPair Pty = new PtyPair();
        protected readonly TDriver Driver = new TDriver();

        protected DriverFixture()
        {
            Driver.TagChanged += (sender, e) => changes.Add(e);
        }

        /// <summary>The project database (an XML file of the XPO stand-in).</summary>
        protected string Connection => InMemoryDataStore.GetConnectionString(file);

        /// <summary>The channel on the pseudo-terminal: short timeouts, so the error paths are quick.</summary>
        protected T Port<T>(T settings) where T : SerialChannelSettings
        {
            settings.DefaultSettings();
            settings.Name = "Line1";
            settings.CommPortName = "COM1";
            settings.CommPortNameLinux = Pty.ChannelPort;
            settings.CommPortReadTimeout = 100;
            settings.Timeout = 1000;
            settings.WaitTime = 10;
            return settings;
        }

        /// <summary>
        /// Stores the settings fill makes and loads them into the driver, then starts its channels:
        /// what Init does behind the driver's licence check.
        /// </summary>
        protected void Start(Action<UnitOfWork> fill)
        {
            using (IDataLayer idl = XpoDefault.GetDataLayer(Connection, AutoCreateOption.DatabaseAndSchema))
            {
                using (var uow = new UnitOfWork(idl))
                {
                    fill(uow);
                    uow.CommitChanges();
                }
                Assert.True(Driver.LoadDriverSettings(idl));
            }
            foreach (Channel channel in Driver.Channels)
                channel.Startup();
        }

        protected static TagDefinition Tag(string name, uint type, string settings = null) => new TagDefinition
        {
            NodeId = new NodeId(name, 2),
            DataType = new NodeId(type, 0),
            DynamicSettings = settings
        };

        protected DataValue NextValue(string name, Func<DataValue, bool> match)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            ChangedTagArgs change;
            while (changes.TryTake(out change, end > DateTime.UtcNow ? end - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (change.NodeId == new NodeId(name, 2) && match(change.DataValues[0]))
                    return change.DataValues[0];
            }
            throw new TimeoutException("no matching value of " + name);
        }

        protected uint Write(string name, object value)
        {
            return Driver.OnWriteTag(new TagDefinition { NodeId = new NodeId(name, 2) }, ref value);
        }

        public void Dispose()
        {
            Driver.Terminate();
            Pty.Dispose();
            File.Delete(file);
        }
    }
}
