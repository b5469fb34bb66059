using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using DriverCodeBase;
using Opc.Ua;
using SerialDriverCodeBase.Properties;

namespace SerialDriverCodeBase
{
    /// <summary>
    /// A channel on a serial port, opened with its SerialChannelSettings (the Linux port name on
    /// Linux when one is set). A reader thread appends what arrives to ReceiveBuffer (under
    /// lockList) and sets NewDataToAnlyze; the driver's channel takes its replies from there.
    /// </summary>
    public class SerialChannel : Channel
    {
        private SerialPort port;
        private Thread readerThread;

        /// <summary>Guards ReceiveBuffer.</summary>
        public readonly object lockList = new object();

        /// <summary>Bytes received and not yet taken, oldest first.</summary>
        public readonly List<byte> ReceiveBuffer = new List<byte>();

        public SerialChannel(CommunicationDriver driver, SerialChannelSettings settings)
            : base(driver, settings)
        {
            SerialSettings = settings;
        }

        public SerialChannelSettings SerialSettings { get; private set; }

        /// <summary>The port name used on this system.</summary>
        public string PortName
        {
            get
            {
                bool unix = Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;
                return unix && !string.IsNullOrEmpty(SerialSettings.CommPortNameLinux) ? SerialSettings.CommPortNameLinux : SerialSettings.CommPortName;
            }
        }

        public override bool IsDeviceOpen()
        {
            return port != null && port.IsOpen;
        }

        public override bool DeviceOpen()
        {
            if (IsDeviceOpen())
                return true;
            try
            {
                port = new SerialPort(PortName, SerialSettings.CommPortBaudRate, (Parity)SerialSettings.CommPortParity,
                    SerialSettings.CommPortDataBits, (StopBits)SerialSettings.CommPortStopBits)
                {
                    Handshake = (Handshake)SerialSettings.CommPortHandshake,
                    RtsEnable = SerialSettings.CommPortRtsEnable,
                    DtrEnable = SerialSettings.CommPortDtrEnable,
                    ReadTimeout = SerialSettings.CommPortReadTimeout,
                    WriteTimeout = SerialSettings.CommPortWriteTimeout
                };
                port.Open();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is InvalidOperationException)
            {
                port = null;
                CommDriver.OnSystemEvent(null, Resources.SerialPortCreationError + ex.Message, EventSeverity.Medium);
                return false;
            }
            lock (lockList)
                ReceiveBuffer.Clear();
            SerialPort opened = port;
            readerThread = new Thread(() => ReadPort(opened)) { IsBackground = true, Name = PortName };
            readerThread.Start();
            return true;
        }

        public override bool DeviceClose()
        {
            SerialPort closing = port;
            port = null;
            if (closing != null)
                closing.Close();
            Thread reader = readerThread;
            readerThread = null;
            if (reader != null && reader != Thread.CurrentThread)
                reader.Join(1000);
            return true;
        }

        public virtual bool DeviceWrite(byte[] data, uint length)
        {
            SerialPort open = port;
            if (open == null || !open.IsOpen)
                return false;
            try
            {
                open.Write(data, 0, (int)length);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>Bytes received and not yet taken.</summary>
        public int GetBytesToRead()
        {
            lock (lockList)
                return ReceiveBuffer.Count;
        }

        private void ReadPort(SerialPort open)
        {
            byte[] buffer = new byte[256];
            while (open.IsOpen)
            {
                int count;
                try
                {
                    count = open.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is ObjectDisposedException)
                {
                    return;
                }
                lock (lockList)
                {
                    for (int i = 0; i < count; i++)
                        ReceiveBuffer.Add(buffer[i]);
                }
                NewDataToAnlyze.Set();
            }
        }
    }
}
