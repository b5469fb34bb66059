// Device stand-ins for the serial driver tests: a pseudo-terminal pair (socat) whose one end is the
// driver's serial port, and on its other end a plain FX PLC or MPI PC adapter answering the frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SerialDrivers.Tests
{
    public sealed class PtyPair : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
        private readonly Process socat;

        public PtyPair()
        {
            Directory.CreateDirectory(dir);
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={ChannelPort} pty,raw,echo=0,link={DevicePort}") { UseShellExecute = false });
            if (!SpinWait.SpinUntil(() => File.Exists(ChannelPort) && File.Exists(DevicePort), 5000))
                throw new TimeoutException("socat made no pseudo-terminals");
            // Reading and writing go through streams of their own: Mono's FileStream, read and
            // written on a terminal, writes back what it has read.
            DeviceIn = new FileStream(DevicePort, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            DeviceOut = new FileStream(DevicePort, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        }

        public string ChannelPort => Path.Combine(dir, "channel");

        public string DevicePort => Path.Combine(dir, "device");

        public FileStream DeviceIn { get; }

        public FileStream DeviceOut { get; }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
            DeviceIn.Dispose();
            DeviceOut.Dispose();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>A device answering on the device end of a pseudo-terminal, from a thread of its own.</summary>
    public abstract class SerialDevice
    {
        private readonly PtyPair port;

        protected SerialDevice(PtyPair port)
        {
            this.port = port;
            new Thread(() =>
            {
                try { Serve(); }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Answers nothing while set.</summary>
        public volatile bool Silent;

        protected abstract void Serve();

        protected byte Read()
        {
            int value = port.DeviceIn.ReadByte();
            if (value < 0)
                throw new IOException("closed");
            return (byte)value;
        }

        protected void Write(params byte[] bytes)
        {
            if (Silent)
                return;
            port.DeviceOut.Write(bytes, 0, bytes.Length);
            port.DeviceOut.Flush();
        }
    }

    /// <summary>
    /// An FX PLC on its programming port: ENQ gets ACK; read bytes (0), write bytes (1) and force
    /// ON/OFF (7, 8) work on Memory (by byte address). Fault spoils every read reply (Nak: every reply).
    /// </summary>
    public sealed class FakeFxPlc : SerialDevice
    {
        public enum Faults { None, Nak, BadSum, NoEtx, Short }

        public FakeFxPlc(PtyPair port) : base(port) { }

        public byte[] Memory { get; } = new byte[0x10000];

        public volatile Faults Fault;

        protected override void Serve()
        {
            while (true)
            {
                byte first = Read();
                if (first == 0x05)
                    Write(0x06);
                if (first != 0x02)
                    continue;
                var frame = new List<byte>();
                while (frame.Count < 3 || frame[frame.Count - 3] != 0x03)
                    frame.Add(Read());
                string text = Encoding.ASCII.GetString(frame.ToArray(), 0, frame.Count - 3);
                lock (Memory)
                    Answer(text[0], text.Substring(1));
            }
        }

        private void Answer(char command, string fields)
        {
            if (Fault == Faults.Nak)
            {
                Write(0x15);
                return;
            }
            int address = Convert.ToInt32(fields.Substring(0, 4), 16);
            if (command == '7' || command == '8')
            {
                int bit = (address & 0xFF) << 8 | address >> 8;
                int bytes = bit >= 0x800 ? 0x100 + (bit - 0x800) / 8 : bit >= 0x500 ? 0xA0 + (bit - 0x500) / 8 : bit >= 0x400 ? 0x80 + (bit - 0x400) / 8 : bit / 8;
                Memory[bytes] = (byte)(command == '7' ? Memory[bytes] | 1 << bit % 8 : Memory[bytes] & ~(1 << bit % 8));
                Write(0x06);
                return;
            }
            int count = Convert.ToInt32(fields.Substring(4, 2), 16);
            if (command == '1')
            {
                for (int i = 0; i < count; i++)
                    Memory[address + i] = Convert.ToByte(fields.Substring(6 + 2 * i, 2), 16);
                Write(0x06);
                return;
            }
            string data = string.Concat(Memory.Skip(address).Take(count).Select(b => b.ToString("X2"))) + "\x03";
            string sum = (data.Sum(c => c) + (Fault == Faults.BadSum ? 1 : 0) & 0xFF).ToString("X2");
            byte[] reply = Encoding.ASCII.GetBytes("\x02" + (Fault == Faults.NoEtx ? data.Replace('\x03', '\x04') : data) + sum);
            Write(Fault == Faults.Short ? reply.Take(reply.Length - 2).ToArray() : reply);
        }
    }

    /// <summary>
    /// An MPI PC adapter with one S7 PLC behind it. It takes a telegram after STX/DLE, acknowledges
    /// it with DLE and sends its replies (each after STX/DLE, acknowledged with DLE). Memory holds the
    /// PLC's areas by (area code, DB number). Identification is its answer to create line.
    /// </summary>
    public sealed class FakeMpiAdapter : SerialDevice
    {
        private const byte STX = 2, DLE = 16, ETX = 3;
        private int pending = -1;

        public FakeMpiAdapter(PtyPair port) : base(port) { }

        public Dictionary<(byte Area, int DB), byte[]> Memory { get; } = new Dictionary<(byte Area, int DB), byte[]>();

        public string Identification = "V161 23";

        /// <summary>Gives the next reply of the PLC (F1: an S7 PDU) a wrong check byte.</summary>
        public volatile bool CorruptNextReply;

        public byte[] Area(byte area, int db)
        {
            lock (Memory)
            {
                if (!Memory.ContainsKey((area, db)))
                    Memory[(area, db)] = new byte[256];
                return Memory[(area, db)];
            }
        }

        protected override void Serve()
        {
            while (true)
            {
                byte first = pending >= 0 ? (byte)pending : Read();
                pending = -1;
                if (first != STX)
                    continue;
                Write(DLE);
                byte[] telegram = ReadFrame();
                if (telegram == null)
                    continue;
                Write(DLE);
                foreach (byte[] reply in Answer(telegram))
                {
                    Write(STX);
                    byte answer = Read();
                    if (answer == DLE)
                    {
                        Write(Frame(reply));
                        answer = Read();
                    }
                    if (answer != DLE)
                    {
                        pending = answer;
                        break;
                    }
                }
            }
        }

        /// <summary>The telegram of a frame, or null when its check byte is wrong.</summary>
        private byte[] ReadFrame()
        {
            var telegram = new List<byte>();
            byte check = DLE ^ ETX;
            while (true)
            {
                byte value = Read();
                if (value == DLE && Read() == ETX)
                    return Read() == check ? telegram.ToArray() : null;
                telegram.Add(value);
                if (value != DLE)
                    check ^= value;
            }
        }

        private byte[] Frame(byte[] telegram)
        {
            byte check = DLE ^ ETX;
            var frame = new List<byte>();
            foreach (byte value in telegram)
            {
                frame.Add(value);
                if (value == DLE)
                    frame.Add(DLE);
                else
                    check ^= value;
            }
            if (CorruptNextReply && telegram.Length > 6 && telegram[4] == 0xF1)
            {
                CorruptNextReply = false;
                check ^= 0xFF;
            }
            return frame.Concat(new byte[] { DLE, ETX, check }).ToArray();
        }

        private IEnumerable<byte[]> Answer(byte[] t)
        {
            if (t[0] == 1)
                return new[] { t[1] == 3 ? new byte[] { 1, 3 }.Concat(Encoding.ASCII.GetBytes(Identification)).ToArray() : new byte[] { 1, 4, 0 } };
            byte local = t[4], remote = t[5];
            if (t[3] == 0x0D)
                return new[] { new byte[] { 0, 0x0C, local, 0x21 }.Concat(new byte[16]).ToArray() };
            if (t[6] == 0x05)
                return new[] { new byte[] { 0, 0x0C, local, remote, 0x05, 0x01 } };
            if (t[6] == 0x80)
                return new[] { new byte[] { 0, 0x0C, local, remote, 0xC0 } };
            if (t[6] != 0xF1)
                return new byte[0][];
            byte counter = t[7];
            byte[] pdu = t.Skip(8).ToArray();
            byte[] head = { 0, 0x0C, local, remote, 0xF1, counter, 0x32, 0x03, 0, 0, pdu[4], pdu[5] };
            byte[] ack = { 0, 0x0C, local, remote, 0xB0, 0x01, counter };
            byte[] reply;
            if (pdu[10] == 0xF0)
                reply = head.Concat(new byte[] { 0, 8, 0, 0, 0, 0, 0xF0, 0, 0, 1, 0, 1, 0, 0xF0 }).ToArray();
            else
            {
                bool bit = pdu[15] == 1;
                int count = pdu[16] << 8 | pdu[17], address = pdu[21] << 16 | pdu[22] << 8 | pdu[23];
                byte[] memory = Area(pdu[20], pdu[18] << 8 | pdu[19]);
                lock (Memory)
                {
                    if (pdu[10] == 0x05)
                    {
                        if (bit)
                            memory[address / 8] = (byte)(pdu[28] != 0 ? memory[address / 8] | 1 << address % 8 : memory[address / 8] & ~(1 << address % 8));
                        else
                            Array.Copy(pdu, 28, memory, address / 8, count);
                        reply = head.Concat(new byte[] { 0, 2, 0, 1, 0, 0, 0x05, 0x01, 0xFF }).ToArray();
                    }
                    else
                    {
                        byte[] data = bit ? new[] { (byte)(memory[address / 8] >> address % 8 & 1) } : memory.Skip(address / 8).Take(count).ToArray();
                        int length = bit ? 1 : count * 8;
                        reply = head.Concat(new byte[] { 0, 2, 0, (byte)(4 + data.Length), 0, 0, 0x04, 0x01, 0xFF, (byte)(bit ? 3 : 4), (byte)(length >> 8), (byte)length }).Concat(data).ToArray();
                    }
                }
            }
            return new[] { ack, reply };
        }
    }
}
