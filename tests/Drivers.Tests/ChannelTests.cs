using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Xpo;
using IpDriverCodeBase;
using Xunit;
using Platform.Tests;

namespace Drivers.Tests
{
    public class ChannelTests
    {
        private static TcpChannel Tcp(int port, int timeout = 1000)
        {
            var settings = new TcpChannelSettings(new UnitOfWork()) { Name = "Tcp", IPAddress = "127.0.0.1", Port = port, Timeout = timeout };
            return new TestChannel(new TestDriver(), settings);
        }

        [Fact]
        public void TcpChannelConnectsToTheDeviceAndExchangesBytes()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The channel's default 5 s: the process's first connect may wait for a pool thread.
            TcpChannel channel = Tcp(((IPEndPoint)listener.LocalEndpoint).Port, 5000);
            try
            {
                Assert.True(channel.DeviceOpen());
                using (TcpClient device = listener.AcceptTcpClient())
                {
                    Assert.True(channel.DeviceWrite(new byte[] { 1, 2, 3 }, 2));
                    var received = new byte[2];
                    Assert.Equal(2, device.GetStream().Read(received, 0, 2));
                    Assert.Equal(new byte[] { 1, 2 }, received);

                    device.GetStream().Write(new byte[] { 7, 8, 9 }, 0, 3);
                    TcpChannelReply reply = channel.DeviceRead(3);
                    Assert.Null(reply.ExceptionObject);
                    Assert.Equal(3, reply.Size);
                    Assert.Equal(new byte[] { 7, 8, 9 }, reply.ReplyBuffer);

                    device.GetStream().Write(new byte[] { 4 }, 0, 1);
                    channel.Timeout = 1000;
                    reply = channel.DeviceRead(2);
                    Assert.IsType<TimeoutException>(reply.ExceptionObject);
                    Assert.Equal(1, reply.Size);
                    Assert.False(channel.IsDeviceOpen());
                }
            }
            finally
            {
                channel.DeviceClose();
                listener.Stop();
            }
        }

        [Fact]
        public void TcpChannelDoesNotOpenWhereNothingListens()
        {
            int port = TestSupport.FreePort();

            TcpChannel channel = Tcp(port);
            Assert.False(channel.DeviceOpen());
            Assert.False(channel.IsDeviceOpen());
        }

        [Fact]
        public void UdpChannelReceivesDatagramsAndAnswersTheirSender()
        {
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var settings = new UdpChannelSettings(new UnitOfWork()) { Name = "Udp", LocalHostPort = port };
            var channel = new UdpChannel(new TestDriver(), settings, false);
            using (var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                try
                {
                    Assert.True(channel.DeviceOpen());
                    Assert.True(channel.BeginDeviceRead(0));

                    device.Send(new byte[] { 0x30, 0x01 }, 2, new IPEndPoint(IPAddress.Loopback, port));
                    device.Send(new byte[] { 0x30, 0x02 }, 2, new IPEndPoint(IPAddress.Loopback, port));
                    Assert.True(SpinWait.SpinUntil(() => { lock (channel.lockThreadObject) return channel.ReceivePacketQueue.Count == 2; }, 5000));
                    Assert.True(channel.NewDataToAnlyze.WaitOne(5000));

                    ReceivedPacket packet;
                    lock (channel.lockThreadObject)
                        packet = channel.ReceivePacketQueue.Dequeue();
                    Assert.Equal(new byte[] { 0x30, 0x01 }, packet.Data);
                    Assert.Equal(((IPEndPoint)device.Client.LocalEndPoint).Port, packet.RemoteEndPoint.Port);

                    Assert.True(channel.DeviceWrite(new byte[] { 0xA2, 9 }, 2, packet.RemoteEndPoint));
                    IPEndPoint from = null;
                    device.Client.ReceiveTimeout = 5000;
                    Assert.Equal(new byte[] { 0xA2, 9 }, device.Receive(ref from));
                    Assert.Equal(port, from.Port);
                }
                finally
                {
                    channel.DeviceClose();
                }
            }
        }

        [Fact]
        public void SerialChannelReportsAPortItCannotOpen()
        {
            TestSerialChannelSettings settings = new TestSerialChannelSettings(new UnitOfWork());
            settings.DefaultSettings();
            settings.CommPortName = settings.CommPortNameLinux = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var driver = new TestDriver();
            var events = new System.Collections.Generic.List<DriverBaseInterfaces.SystemEventArgs>();
            driver.SystemEvent += (sender, e) => events.Add(e);

            var channel = new SerialDriverCodeBase.SerialChannel(driver, settings);

            Assert.False(channel.DeviceOpen());
            Assert.False(channel.IsDeviceOpen());
            Assert.StartsWith(SerialDriverCodeBase.Properties.Resources.SerialPortCreationError, Assert.Single(events).EventName);
        }

        [Fact]
        public void SerialChannelOpensAPseudoTerminalAndExchangesBytes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string channelEnd = Path.Combine(dir, "channel"), deviceEnd = Path.Combine(dir, "device");
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={channelEnd} pty,raw,echo=0,link={deviceEnd}") { UseShellExecute = false });
            try
            {
                Assert.True(SpinWait.SpinUntil(() => File.Exists(channelEnd) && File.Exists(deviceEnd), 5000));
                var uow = new UnitOfWork();
                TestSerialChannelSettings settings = new TestSerialChannelSettings(uow);
                settings.DefaultSettings();
                settings.CommPortName = "COM1";
                settings.CommPortNameLinux = channelEnd;
                var driver = new TestDriver();
                string refusal = null;
                driver.SystemEvent += (sender, e) => refusal = e.EventName;
                var channel = new SerialDriverCodeBase.SerialChannel(driver, settings);

                // Separate streams: Mono's FileStream, reading and writing a terminal through one
                // stream, echoes back what it read.
                using (var deviceIn = new FileStream(deviceEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
                using (var deviceOut = new FileStream(deviceEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                {
                    Assert.True(channel.DeviceOpen(), refusal);
                    try
                    {
                        Assert.True(channel.DeviceWrite(new byte[] { 0x10, 0x02, 0x99 }, 2));
                        var received = new byte[2];
                        Task<int> read = deviceIn.ReadAsync(received, 0, 2);
                        Assert.True(read.Wait(5000));
                        Assert.Equal(new byte[] { 0x10, 0x02 }, received.Take(read.Result));

                        deviceOut.Write(new byte[] { 0x10, 0x03, 0x13 }, 0, 3);
                        deviceOut.Flush();
                        Assert.True(SpinWait.SpinUntil(() => channel.GetBytesToRead() == 3, 5000));
                        Assert.True(channel.NewDataToAnlyze.WaitOne(5000));
                        lock (channel.lockList)
                            Assert.Equal(new byte[] { 0x10, 0x03, 0x13 }, channel.ReceiveBuffer);
                    }
                    finally
                    {
                        channel.DeviceClose();
                    }
                }
            }
            finally
            {
                socat.Kill();
                socat.WaitForExit();
                Directory.Delete(dir, true);
            }
        }
    }
}
