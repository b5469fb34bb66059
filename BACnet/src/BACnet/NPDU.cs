/*
 * Builds and parses the header of a BACnet network-layer message, which wraps an APDU. Each
 * constructor calls Init and then sets the expecting-reply flag and, in most cases, the APDU
 * service choice. The flags live as bits of one control byte, and each flag property changes only
 * its own bit. Pack and Expand walk the same field order: version and control first, then the
 * optional destination, source, hop count and message-type fields, and finally the APDU.
 */
using System;
using System.Collections.Generic;

namespace BACnet
{
	/// <summary>
	/// 
	/// BACnet Network Protocol Data Unit
	/// 
	/// </summary>
	public class NPDU : Framing.IPackable, Buffers.IBufferExpander
	{
		#region fields

		private byte version;
		/// <summary>
		/// Bits 0–1 hold the priority, bit 2 the expecting-reply flag, bit 3 the source flag, bit 5
		/// the destination flag and bit 7 the message-type flag.
		/// </summary>
		private byte control;
		private APDU apdu;
		private ushort dnet;
		private byte[] dadr;
		private ushort snet;
		private byte[] sadr;
		private byte hopCount;
		private byte messageType;
		private ushort vendorId;

		#endregion


		#region constructor

		/// <summary>
		/// Confirmed services expect a reply, so this sets bit 2 of control.
		/// </summary>
		public NPDU(BACnetEnums.ConfirmedService ConfirmedServiceChoice, bool DestinationSpecifierPresent = false)
		{
			Init(DestinationSpecifierPresent);

			this.DataExpectingReply = true;

			this.Apdu.ConfirmedServiceChoice = ConfirmedServiceChoice;
		}


		public NPDU(BACnetEnums.UnconfirmedService UnconfirmedServiceChoice, bool DestinationSpecifierPresent = false)
		{
			Init(DestinationSpecifierPresent);

			this.DataExpectingReply = false;

			this.Apdu.UnconfirmedServiceChoice = UnconfirmedServiceChoice;
		}


		public NPDU(BACnetEnums.BACnet_BVLC_FUNCTION BvlcFunctionChoice, bool DestinationSpecifierPresent = false)
		{
			Init(DestinationSpecifierPresent);

			this.DataExpectingReply = false;
		}


		/// <summary>
		/// With no service given, the APDU defaults to an unconfirmed WHO_IS request.
		/// </summary>
		public NPDU(bool DestinationSpecifierPresent = false)
		{
			Init(DestinationSpecifierPresent);

			this.DataExpectingReply = false;

			this.Apdu.UnconfirmedServiceChoice = BACnetEnums.UnconfirmedService.WHO_IS;
		}

		#endregion


		#region properties

		public byte Version {
			get {
				return version;
			}
			set {
				version = value;
			}
		}

		public BACnetEnums.NetworkPriority NetworkPriority {
			set {
				// Keeps the low two bits of the value and every other bit of control. For example,
				// control 0x24 with a value of 3 gives 0x27.
				control = (byte)((byte)value & 0x3 | control & 0xfc);
			}
		}

		public bool DataExpectingReply {
			get {
				return (control & 0x4) == 4;
			}
			set {
				// The bool becomes 0 or 1, is shifted into bit 2 and added to control with that
				// bit cleared. For example, control 0x20 set to true gives 0x24. The other flag
				// setters below work the same way on their own bits.
				control = (byte)((System.Convert.ToByte(value) << 2) + (control & 0xfb));
			}
		}

		public bool SourceSpecifierPresent {
			get {
				return (control & 0x8) == 8;
			}
			set {
				control = (byte)((System.Convert.ToByte(value) << 3) + (control & 0xf7));
			}
		}

		public bool DestinationSpecifierPresent {
			get {
				return (control & 0x20) == 32;
			}
			set {
				control = (byte)((System.Convert.ToByte(value) << 5) + (control & 0xdf));
			}
		}

		public bool MessageTypePresent {
			get {
				return (control & 0x80) == 128;
			}
			set {
				control = (byte)((System.Convert.ToByte(value) << 7) + (control & 0x7f));
			}
		}

		public ushort DNET {
			get {
				return dnet;
			}
			set {
				dnet = value;
			}
		}

		public byte DLEN {
			get {
				return (byte)dadr.Length;
			}
			set {
				// Replaces dadr with a zero-filled array of the given length, so any earlier
				// address bytes are lost.
				dadr = new byte[value];
			}
		}

		public byte[] DADR {
			get {
				return dadr;
			}
			set {
				dadr = value;
			}
		}

		public uint DAddress {
			get {
				return BufferExpand.getUInt32(DADR);
			}
			set {
				dadr = BufferExpand.getArray(value);
			}
		}


		public ushort SNET {
			get {
				return snet;
			}
			set {
				snet = value;
			}
		}

		public byte SLEN {
			get {
				return (byte)sadr.Length;
			}
			set {
				sadr = new byte[value];
			}
		}

		public byte[] SADR {
			get {
				return sadr;
			}
			set {
				sadr = value;
			}
		}

		public uint SAddress {
			get {
				return BufferExpand.getUInt32(SADR);
			}
			set {
				sadr = BufferExpand.getArray(value);
			}
		}

		public byte MessageType {
			get {
				return messageType;
			}
			set {
				messageType = value;
			}
		}

		public ushort VendorID {
			get {
				return vendorId;
			}
			set {
				vendorId = value;
			}
		}

		public APDU Apdu {
			get {
				return apdu;
			}
		}
		#endregion


		#region methods

		/// <summary>
		/// Control is zeroed before the flags are set, so no bits survive from earlier use. A new
		/// APDU replaces any previous one, and the hop count starts at 255.
		/// </summary>
		public void Init(bool inDestinationSpecifierPresent = false)
		{
			this.Version = 1;
			control = 0;
			this.SourceSpecifierPresent = false;
			this.NetworkPriority = BACnetEnums.NetworkPriority.NORMAL;
			this.DestinationSpecifierPresent = inDestinationSpecifierPresent;
			this.MessageTypePresent = false;
			hopCount = byte.MaxValue;
			apdu = new APDU();
		}


		public byte[] Pack()
		{
			var list = new List<byte>();
			bool flag = true;

			list.Add(version);
			list.Add(control);
			// Writes the destination network as two bytes, then the address length, and the
			// address bytes only when that length is nonzero.
			if (DestinationSpecifierPresent)
			{
				list.AddRange(BufferExpand.toArray(dnet));
				list.Add(DLEN);
				if (DLEN != 0)
				{
					list.AddRange(dadr);
				}
			}
			if (SourceSpecifierPresent)
			{
				list.AddRange(BufferExpand.toArray(snet));
				list.Add(SLEN);
				if (SLEN != 0)
				{
					list.AddRange(sadr);
				}
			}
			// The hop count comes after the source block but is written only when a destination is
			// present.
			if (DestinationSpecifierPresent)
			{
				list.Add(hopCount);
			}
			if (MessageTypePresent)
			{
				list.Add(messageType);
				list.AddRange(BufferExpand.toArray(vendorId));
				// A message type of 1 leaves the APDU out of the output.
				if (messageType == 1)
				{
					flag = false;
				}
			}
			if (flag)
			{
				list.AddRange(apdu.Pack());
			}

			return list.ToArray();
		}

		public void Expand(ref byte[] DataArray, ref int Offset)
		{
			// Init clears all state first. The control byte read next decides which optional
			// fields follow.
			Init();
			Version = BufferExpand.toByte(ref DataArray, ref Offset);
			control = BufferExpand.toByte(ref DataArray, ref Offset);
			if (DestinationSpecifierPresent)
			{
				DNET = BufferExpand.toUInt16(ref DataArray, ref Offset);
				// Setting DLEN allocates dadr, so DLEN reads back correctly even when no address
				// bytes follow.
				DLEN = BufferExpand.toByte(ref DataArray, ref Offset);
				if (DLEN > 0)
				{
					DADR = BufferExpand.toArray(ref DataArray, ref Offset, DLEN);
				}
			}
			if (SourceSpecifierPresent)
			{
				SNET = BufferExpand.toUInt16(ref DataArray, ref Offset);
				SLEN = BufferExpand.toByte(ref DataArray, ref Offset);
				if (SLEN > 0)
				{
					sadr = BufferExpand.toArray(ref DataArray, ref Offset, SLEN);
				}
			}
			if (DestinationSpecifierPresent)
			{
				hopCount = BufferExpand.toByte(ref DataArray, ref Offset);
			}
			if (MessageTypePresent)
			{
				MessageType = BufferExpand.toByte(ref DataArray, ref Offset);
				vendorId = BufferExpand.toUInt16(ref DataArray, ref Offset);
			}

			// The APDU is decoded only when bytes remain after the header. Unlike Pack, the
			// message type is not checked here.
			if (DataArray.Length > Offset)
			{
				apdu.Expand(ref DataArray, ref Offset);
			}
		}
		#endregion
	}
}
