/*
 * Handles the byte-level traffic of a serial channel: single-byte writes and reads, a handshake
 * that retries until byte 16 comes back, unstuffing of received frames and the open and close
 * overrides. Reads take bytes from the shared ReceiveBuffer under lockList and wait on the
 * NewDataToAnlyze event. A failed read drains leftover bytes through WaitForData. UnstuffFrame
 * keeps its escape state in fields between calls, so one frame can arrive over several chunks.
 */
using System;
using System.Threading;
using DriverCodeBase.Enumerators;
using SerialDriverCodeBase;

namespace MpiPc.Driver

{
  internal partial class MpiPcChannel : SerialChannel, IDisposable
  {
    private byte ComputeXorChecksum(byte[] data, ushort length)
    {
      // Starts at 19 and XORs every byte except those equal to 16; for data {1,16,2}, 19^1 = 18,
      // the 16 is skipped, and 18^2 = 16.
      byte checksum = 19;
      for (ushort index = 0; index < length; ++index)
      {
        if (data[(int) index] != (byte) 16)
          checksum ^= data[(int) index];
      }
      return checksum;
    }

    private bool WaitForResponse()
    {
      DateTime start = DateTime.UtcNow;
      double elapsed = 0.0;
      // Each pass clears the buffer, sends byte 2 and reads one reply. Byte 16 means success, and
      // a reply of 2 is answered with 16 first. Any other reply or a read timeout retries until
      // Timeout ms have passed.
      while (elapsed < this.Timeout)
      {
        if (this.disposing)
          return false;
        lock (lockList)
          ReceiveBuffer.Clear();
        if (!this.SendByte((byte) 2))
          return false;
        byte response = 0;
        if (this.ReadByte(ref response))
        {
          if (response == (byte) 16)
          {
            this.lastError = DriverErrorCodes.NoError;
            return true;
          }
          if (response == (byte) 2 && !this.SendByte((byte) 16))
            return false;
        }
        elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
      }
      return false;
    }

    private bool SendByte(byte value)
    {
      byte[] buffer = new byte[1];
      buffer[0] = value;
      if (this.DeviceWrite(buffer, 1U))
        return true;
      this.lastError = DriverErrorCodes.WriteError;
      Thread.Sleep(1);
      return false;
    }

    private bool ExpectByte(byte expected)
    {
      byte[] buffer = new byte[1];
      if (!this.ReadExactBytes(buffer, 1U))
      {
        this.lastError = DriverErrorCodes.NetworkNotConnectedOrTimeout;
        return false;
      }
      // A byte that arrives but differs sets UnexpectedResponse rather than the timeout code, so
      // lastError tells the two failures apart.
      if ((int) buffer[0] != (int) expected)
      {
        this.lastError = DriverErrorCodes.UnexpectedResponse;
        return false;
      }
      this.lastError = DriverErrorCodes.NoError;
      return true;
    }

    private bool ReadByte(ref byte value)
    {
      byte[] buffer = new byte[1];
      if (!this.ReadExactBytes(buffer, 1U))
      {
        this.lastError = DriverErrorCodes.NetworkNotConnectedOrTimeout;
        return false;
      }
      value = buffer[0];
      this.lastError = DriverErrorCodes.NoError;
      return true;
    }

    /// <summary>
    /// Appends bytes to receiveBytes at frameLength and drops the 16 in front of each escaped byte.
    /// The result counts 16,16 pairs; for {5,16,16,7} it stores 5,16,7 and returns 1.
    /// </summary>
    private uint UnstuffFrame(byte[] data, uint length)
    {
      uint result = 0;
      uint index = 0;
      while (length > index)
      {
        if (data[(int) index] == (byte) 16 || this.escapePending)
        {
          if (!this.escapePending)
          {
            this.escapePending = true;
            ++index;
            continue;
          }
          // After 16,3 the next byte is stored as frameType, isBusy is set and 0 is returned,
          // which ends the call early.
          if (data[(int) index] == (byte) 3 || this.dleReceived)
          {
            if (this.dleReceived)
            {
              this.frameType = data[(int) index];
              this.escapePending = false;
              this.dleReceived = false;
              this.isBusy = true;
              return 0;
            }
            // A 3 following a chunk that ended on an unpaired 16 sets hasFault.
            if (this.frameEnded)
              this.hasFault = true;
            this.frameEnded = false;
            this.dleReceived = true;
            ++index;
            this.frameType = (byte) 0;
            continue;
          }
          // A 16 after a chunk that ended on an unpaired 16 is stored but not counted.
          if (data[(int) index] == (byte) 16 && !this.frameEnded)
            ++result;
        }
        this.frameEnded = false;
        this.escapePending = false;
        this.dleReceived = false;
        this.receiveBytes[(int) this.frameLength++] = data[(int) index++];
      }
      if (result != 0U)
        return result;
      // When the chunk ends on an unpaired 16, returns 1 and sets frameEnded so the next call
      // treats its first byte as the escaped one.
      if (!this.escapePending || this.dleReceived)
        return result;
      ++result;
      this.frameEnded = true;
      return result;
    }

    /// <summary>
    /// Clears ReceiveBuffer and sleeps WaitTime ms, or 1 ms when WaitTime is 0. It returns once a
    /// sleep passes with no new bytes or Timeout ms have elapsed.
    /// </summary>
    public void WaitForData()
    {
      DateTime start = DateTime.UtcNow;
      int period = this.WaitTime;
      if (period == 0)
        period = 1;
      while (!this.disposing)
      {
        if (ReceiveBuffer.Count > 0)
        {
          lock (lockList)
            ReceiveBuffer.Clear();
        }
        Thread.Sleep(period);
        double totalMilliseconds = (DateTime.UtcNow - start).TotalMilliseconds;
        if (ReceiveBuffer.Count == 0 || totalMilliseconds >= this.Timeout)
          return;
      }
    }

    public bool ReadExactBytes(byte[] data, uint length)
    {
      this.isReceiving = true;
      DateTime start = DateTime.UtcNow;
      this.GetBytesToRead();
      double elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
      bool success = false;
      // Waits at most half of Timeout, polling the event in 10 ms slices, until length bytes are
      // buffered. It then copies and removes them together under lockList.
      while (elapsed < this.Timeout / 2 && !success && !this.disposing)
      {
        if (ReceiveBuffer.Count < length)
        {
          if (NewDataToAnlyze.WaitOne(10))
            NewDataToAnlyze.Reset();
          elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
          continue;
        }
        lock (lockList)
        {
          ReceiveBuffer.GetRange(0, (int) length).CopyTo(data);
          ReceiveBuffer.RemoveRange(0, (int) length);
        }
        success = true;
      }
      // On failure, drains any partial reply so a later read doesn't pick it up.
      if (!success && !this.disposing)
        this.WaitForData();
      this.isReceiving = false;
      return success;
    }

    public override bool TestChannelComm()
    {
      return base.DeviceOpen();
    }

    public override bool IsDeviceOpen()
    {
      if (this.deviceOpenState)
        return base.IsDeviceOpen();
      // When deviceOpenState is false, passes true for state bit 0 to the base and reports closed
      // without asking the base.
      base.SetStateCommandVariableBit(!this.deviceOpenState, (ushort) 0);
      return this.deviceOpenState;
    }

    public override bool DeviceOpen()
    {
      // Closes first so the open starts from a closed port. Any failing step returns false.
      if (!base.DeviceClose())
        return false;
      if (!base.DeviceOpen())
        return false;
      return this.OpenDevice();
    }

    public override bool DeviceClose()
    {
      // ReleaseStations runs only while deviceOpenState is set.
      if (this.deviceOpenState)
        this.ReleaseStations();
      return base.DeviceClose();
    }

    public override bool DeviceWrite(byte[] data, uint length)
    {
      // While disposing, writes report success without touching the device, which also makes
      // SendByte succeed.
      if (this.disposing)
        return true;
      return base.DeviceWrite(data, length);
    }
  }
}
