using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IpDriverCodeBase;
using SerialDriverCodeBase;

namespace Drivers.Tests
{
    // A small driver on the base, for the tests. Its device keeps a memory of bytes: a read sends
    // {1, address (2 bytes), size} and gets size bytes back; a write sends {2, address, size,
    // bytes} and gets one byte, 0 for done. A tag names its address as "Address=n".
    public class TestDriver : CommunicationDriver
    {
        public override bool LoadDriverSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                TestDriverSettings settings = new XPQuery<TestDriverSettings>(uow).SingleOrDefault();
                if (settings == null)
                    LoadDefaultSettings();
                else
                    LoadDriverSettings(settings);
                return true;
            }
        }

        public override void SaveDriverSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                TestDriverSettings settings = new XPQuery<TestDriverSettings>(uow).SingleOrDefault() ?? new TestDriverSettings(uow);
                SaveDriverSettings(settings);
                uow.CommitChanges();
            }
        }

        public override Channel CreateChannel(ChannelSettings settings) => new TestChannel(this, (TcpChannelSettings)settings);

        public override Station CreateStation(StationSettings settings) => new TestStation(this, settings);

        public override Tag CreateTag(TagDefinition tagtoAdd) => new Tag(tagtoAdd);

        public override Tag CreateTag(TagDefinition tagtoAdd, uint byteoffset, uint bitoffset) => new Tag(tagtoAdd, byteoffset, bitoffset);

        public override TagSettings CreateTagSettings(Session session, Tag tag) => new TagSettings(session, tag);
    }

    public class TestDriverSettings : DriverSettings
    {
        public TestDriverSettings(Session session) : base(session) { }
    }

    public class TestSerialChannelSettings : SerialChannelSettings
    {
        public TestSerialChannelSettings(Session session) : base(session) { }
    }

    public class TestStation : Station
    {
        public TestStation(CommunicationDriver driver, StationSettings settings) : base(driver, settings) { }

        public override CommJob CreateJob(Tag tag) => new TestJob(this, tag);
    }

    public class TestJob : CommJob
    {
        public TestJob(Station station, Tag tag) : base(station, tag)
        {
            var settings = new DynTagSettings();
            settings.TryParse(tag.TagNode.DynamicSettings);
            Address = ushort.Parse(settings.Values["Address"]);
        }

        public ushort Address { get; }
    }

    public class TestChannel : TcpChannel
    {
        public TestChannel(CommunicationDriver driver, TcpChannelSettings settings) : base(driver, settings) { }

        public override DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            var request = new byte[] { 1, (byte)((TestJob)job).Address, (byte)(((TestJob)job).Address >> 8), (byte)job.TotalJobSize };
            if (!DeviceWrite(request, (uint)request.Length))
                return DriverErrorCodes.WriteError;
            TcpChannelReply reply = DeviceRead((int)job.TotalJobSize);
            if (reply.ExceptionObject != null)
                return DriverErrorCodes.CommunicationTimeout;
            data = reply.ReplyBuffer;
            return DriverErrorCodes.NoError;
        }

        public override DriverErrorCodes WriteJob(CommJob job)
        {
            object value = null;
            job.GetJobData(ref value);
            byte[] bytes = (byte[])value;
            var request = new byte[] { 2, (byte)((TestJob)job).Address, (byte)(((TestJob)job).Address >> 8), (byte)bytes.Length }.Concat(bytes).ToArray();
            if (!DeviceWrite(request, (uint)request.Length))
                return DriverErrorCodes.WriteError;
            TcpChannelReply reply = DeviceRead(1);
            if (reply.ExceptionObject != null)
                return DriverErrorCodes.CommunicationTimeout;
            return reply.ReplyBuffer[0] == 0 ? DriverErrorCodes.NoError : DriverErrorCodes.NegativeResponse;
        }
    }

    /// <summary>The device of TestDriver on 127.0.0.1: a memory of 256 bytes behind a TCP listener.</summary>
    public sealed class MemoryDevice : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread thread;
        private TcpClient client;

        public MemoryDevice()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public byte[] Memory { get; } = new byte[256];

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        var header = new byte[4];
                        while (ReadAll(stream, header))
                        {
                            int address = header[1] | header[2] << 8, size = header[3];
                            if (header[0] == 1)
                            {
                                stream.Write(Memory, address, size);
                                continue;
                            }
                            var data = new byte[size];
                            ReadAll(stream, data);
                            lock (Memory)
                                Array.Copy(data, 0, Memory, address, size);
                            stream.WriteByte(0);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
            }
        }

        private static bool ReadAll(NetworkStream stream, byte[] buffer)
        {
            for (int read = 0; read < buffer.Length;)
            {
                int count;
                try { count = stream.Read(buffer, read, buffer.Length - read); }
                catch (System.IO.IOException) { return false; }
                if (count == 0)
                    return false;
                read += count;
            }
            return true;
        }

        public void Dispose()
        {
            listener.Stop();
            client?.Close();
            thread.Join(5000);
        }
    }
}
