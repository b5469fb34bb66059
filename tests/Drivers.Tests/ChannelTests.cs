using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using MelsecFX;
using OmronEthernetIP;
using Opc.Ua;
using Xunit;

namespace Drivers.Tests
{
    public class ChannelTests
    {
        private static byte[] ReadAll(NetworkStream stream, int size)
        {
            var buffer = new byte[size];
            for (int read = 0, count = 1; read < size && count > 0; read += count)
                count = stream.Read(buffer, read, size - read);
            return buffer;
        }

        [Fact]
        public void TcpChannelExchangesWithTheDeviceAndClosesOnALateReply()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var driver = new OmronEthernetIPDriver();
            var uow = new UnitOfWork();
            // The channel's default 5 s to connect: the process's first connect may wait for a pool thread.
            Channel channel = driver.CreateChannel(new OmronEthernetIPChannelSettings(uow) { IPAddress = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port });
            Station station = driver.CreateStation(new OmronEthernetIPStationSettings(uow) { Name = "NJ" });
            channel.AddStation(station);
            CommJob job = station.CreateJob(driver.CreateTag(new TagDefinition { NodeId = new NodeId("Counter", 2), DataType = new NodeId(DataTypes.Int32, 0), DynamicSettings = "omron:Station=NJ;Address=Counter" }));
            bool closed = false;
            // The PLC stand-in answers the session request with its echo, then sends 10 bytes of a reply.
            var device = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.Write(ReadAll(stream, 28), 0, 28);
                    byte[] request = ReadAll(stream, 24);
                    ReadAll(stream, BitConverter.ToUInt16(request, 2));
                    stream.Write(request, 0, 10);
                    try { closed = stream.Read(new byte[1], 0, 1) == 0; }
                    catch (IOException) { closed = true; }
                }
            });
            device.Start();
            try
            {
                Assert.True(channel.DeviceOpen());
                channel.Timeout = 1000;

                Assert.Equal((DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorRepTooShort, channel.ReadJob(job, out byte[] data));
                Assert.False(channel.IsDeviceOpen());
                Assert.True(device.Join(5000));
                Assert.True(closed);

                listener.Stop();
                Assert.False(channel.DeviceOpen());
            }
            finally
            {
                channel.DeviceClose();
                listener.Stop();
            }
        }

        [Fact]
        public void SerialChannelReportsAPortItCannotOpen()
        {
            var settings = new MelsecFXChannelSettings(new UnitOfWork());
            settings.DefaultSettings();
            settings.CommPortName = settings.CommPortNameLinux = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var driver = new MelsecFXDriver();
            var events = new List<SystemEventArgs>();
            driver.SystemEvent += (sender, e) => events.Add(e);
            Channel channel = driver.CreateChannel(settings);

            Assert.False(channel.DeviceOpen());
            Assert.False(channel.IsDeviceOpen());
            Assert.StartsWith(SerialDriverCodeBase.Properties.Resources.SerialPortCreationError, Assert.Single(events).EventName);
        }
    }
}
