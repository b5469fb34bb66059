using System;
using System.Collections.Generic;
using System.Linq;

namespace BACnet
{
    /// Class for the BACNet defined APDU as defined in BACnet Standard 135 2012, section 20.1.2 APDU
    /// This class can decode and encode a BACnet APDU defination
    /// see also: http://www.bacnetwiki.com/wiki/index.php?title=APDU
    public class APDU : Framing.IPackable, Buffers.IBufferExpander
    {
        private byte _pduFlags;
        private byte _SEGMaxResp;
        private byte _InvokeID;
        private byte _SequenceNumber;
        private byte _WindowSize;
        private byte _ServiceChoice;
        private byte _ReasonCode;
        private ServiceTagList _serviceRequest;

        /// <summary>
        ///     Constructor
        /// </summary>
        public APDU()
        {
            Init();
        }

        public BACnetEnums.BACnetPDU PduType
        {
            get
            {
                // The PDU type lives in bits 4 to 6 of the first octet, so the mask 0x70 leaves
                // the type as a multiple of 16.
                return (BACnetEnums.BACnetPDU)(_pduFlags & 0x70);
            }
            set
            {
                // This keeps bit 7 and the low nibble flags and replaces only bits 4 to 6. The two
                // masks never overlap, so the addition acts as a bitwise OR.
                _pduFlags = (byte)(((byte)value & 0x70) + (_pduFlags & 0x8F));
            }
        }

        /// True if this service transaction will use the segmentation of APDU messages in this transaction
        public bool SEG
        {
            get
            {
                return Convert.ToBoolean(_pduFlags & 0x8);
            }
            set
            {
                // SEG is bit 3. For example, flags 0x10 with SEG set to true become 0x18, and
                // setting it back to false clears only that bit.
                _pduFlags = (byte)((Convert.ToByte(value) << 3) + (_pduFlags & 0xF7));
            }
        }

        // True if this segment of the APDU message is not the last segment.
        public bool MOR { set { _pduFlags = (byte)((Convert.ToByte(value) << 2) + (_pduFlags & 0xFB)); } }

        /// True if the responding device will be able to accept multiple APDU segments in this transaction.
        public bool SA { set { _pduFlags = (byte)((Convert.ToByte(value) << 1) + (_pduFlags & 0xFD)); } }

        /// For UnconfirmedServices and NACK
        public bool NAK { set { _pduFlags = (byte)((Convert.ToByte(value) << 1) + (_pduFlags & 0xFD)); } }

        //for reject
        public bool SRV { set { _pduFlags = (byte)(Convert.ToByte(value) + (_pduFlags & 0xFE)); } }

        /// <summary>
        /// Maximum number of APDU segments the sending device is acceptable in reply to the transaction
        /// </summary>
        public byte MaxSegs
        {
            get
            {
                // MaxSegs is bits 4 to 6 of the second octet of a confirmed request. The setter
                // keeps only the low three bits of the value, so 9 is stored as 1.
                return (byte)((_SEGMaxResp & 0x70) >> 4);
            }
            set
            {
                _SEGMaxResp = (byte)(((value & 0x7) << 4) + (_SEGMaxResp & 0x8F));
            }
        }

        /// <summary>
        /// Maximum number of octect the sending device iss able to accept in reply to the transaction
        /// </summary>
        public byte MaxResp
        {
            get
            {
                // MaxResp is the low nibble of the same octet that holds MaxSegs. The setter drops
                // any bits above 0x0F, so 0x15 is stored as 5.
                return (byte)(_SEGMaxResp & 0x0F);
            }
            set
            {
                _SEGMaxResp = (byte)((value & 0x0F) + (_SEGMaxResp & 0xF0));
            }
        }

        /// <summary>
        /// Value used for relating confirmed service request and response messages with in the transaction.
        /// </summary>
        public byte InvokeId
        {
            get
            {
                return _InvokeID;
            }
            set
            {
                _InvokeID = value;
            }
        }

        /// <summary>
        /// Sequence number of the segment sent
        /// </summary>
        public byte SequenceNumber
        {
            get
            {
                return _SequenceNumber;
            }
            set
            {
                _SequenceNumber = value;
            }
        }

        /// <summary>
        /// Number of segment, the device sending the segment is prepared to accept in the group of APDUs sent prior to the next acknowledgement
        /// </summary>
        public byte WindowSize
        {
            get
            {
                return _WindowSize;
            }
            set
            {
                _WindowSize = value;
            }
        }

        /// <summary>
        /// Reason for rejection of an a confirmed service request
        /// </summary>
        public byte RejectReason
        {
            get
            {
                return _ReasonCode;
            }
            set
            {
                _ReasonCode = value;
            }
        }

        /// <summary>
        /// Reason for aborting a confirmed request transaction
        /// </summary>
        public byte AbortReason
        {
            get
            {
                return _ReasonCode;
            }
            set
            {
                _ReasonCode = value;
            }
        }

        /// <summary>
        /// Which Confirmed Service the APDU is constructed for. Setting any other Service will set the PDU Type.
        /// </summary>
        public BACnetEnums.ConfirmedService ConfirmedServiceChoice
        {
            get
            {
                return (BACnetEnums.ConfirmedService)_ServiceChoice;
            }
            set
            {
                _ServiceChoice = (byte)value;
                // Setting the service choice also overwrites the PDU type bits. Set this after
                // PduType, or the type will be changed back.
                PduType = BACnetEnums.BACnetPDU.CONFIRMED_REQUEST;
            }
        }

        /// <summary>
        /// Which Unconfirmed Service the APDU is constructed for. Setting this property will also set the correct PDU Type.
        /// </summary>
        public BACnetEnums.UnconfirmedService UnconfirmedServiceChoice
        {
            get
            {
                return (BACnetEnums.UnconfirmedService)_ServiceChoice;
            }
            set
            {
                _ServiceChoice = (byte)value;
                PduType = BACnetEnums.BACnetPDU.UNCONFIRMED_REQUEST;
            }
        }

        public BACnetEnums.BACnet_BVLC_FUNCTION BvlcFunctionServiceChoice
        {
            get
            {
                return (BACnetEnums.BACnet_BVLC_FUNCTION)_ServiceChoice;
            }
            set
            {
                _ServiceChoice = (byte)value;
                PduType = BACnetEnums.BACnetPDU.CONFIRMED_REQUEST;
            }
        }

        /// Get the Request tag list, this is a the request to a service, except the service choice itself, for example ReadProperty
        /// this will only be the list of tags
        /// <see cref="ServiceTagList" />
        public ServiceTagList ServiceRequest
        {
            get { return _serviceRequest; }
        }

        /// Initialize the APDU, will reset all APDU information, for example seg flags, maxsegs, so ensure that information is not
        /// lost, while initializing before pack or expanding.
        public void Init()
        {
            _pduFlags = 0;
            _SEGMaxResp = 0;
            _InvokeID = 0;
            _SequenceNumber = 0;
            _WindowSize = 0;
            _serviceRequest = new ServiceTagList();
            _ServiceChoice = 0;
            _ReasonCode = 0;
            // The type is set after the flags are zeroed, so a fresh APDU starts as an unconfirmed
            // request with every flag bit clear.
            PduType = BACnetEnums.BACnetPDU.UNCONFIRMED_REQUEST;
            SEG = false;
            SA = false;
            NAK = false;
            SRV = false;
            MOR = false;
            // The default MaxResp code is 5. Expand keeps this default only for types that do not
            // read the second octet.
            MaxResp = 5;
            MaxSegs = 0;
        }

        /// pack this APDU
        /// <returns> an array of byte BACnet 'bits'</returns>
        public byte[] Pack()
        {
            // The first octet is always the flags byte. The remaining layout depends on the PDU
            // type held in that byte.
            List<byte> tmpBuffer = new List<byte>();
            tmpBuffer.Add(_pduFlags);
            var pduType = PduType;

            // The branches test the numeric type values, since the type is a multiple of 16. A
            // type that matches no case is packed as the single flags octet.
            if ((int)pduType <= 48)
            {
                switch (pduType)
                {
                    case BACnetEnums.BACnetPDU.CONFIRMED_REQUEST:
                    {
                        tmpBuffer.Add(_SEGMaxResp);
                        tmpBuffer.Add(_InvokeID);
                        // Sequence number and window size are written only when the SEG flag in
                        // the first octet is set. Expand uses the same flag to decide whether to
                        // read them, so both sides must stay in step.
                        if (SEG)
                        {
                            tmpBuffer.Add(_SequenceNumber);
                            tmpBuffer.Add(_WindowSize);
                        }
                        tmpBuffer.Add(_ServiceChoice);
                        // The service tags are appended after the service choice octet, with no
                        // length prefix. The receiver finds the end from the buffer length or a
                        // closing tag.
                        tmpBuffer.AddRange(_serviceRequest.Pack());
                        break;
                    }

                    case BACnetEnums.BACnetPDU.UNCONFIRMED_REQUEST:
                    {
                        tmpBuffer.Add(_ServiceChoice);
                        tmpBuffer.AddRange(_serviceRequest.Pack());
                        break;
                    }

                    case BACnetEnums.BACnetPDU.SIMPLE_ACK:
                    {
                        tmpBuffer.Add(_InvokeID);
                        tmpBuffer.Add(_ServiceChoice);
                        break;
                    }

                    case BACnetEnums.BACnetPDU.COMPLEX_ACK:
                    {
                        tmpBuffer.Add(_InvokeID);
                        // A complex ack carries the acknowledged service choice and then its
                        // result tags.
                        tmpBuffer.Add(_ServiceChoice); // service ACK choice
                        tmpBuffer.AddRange(_serviceRequest.Pack());
                        break;
                    }
                }
            }
            else if ((int)pduType <= 80)
            {
                switch (pduType)
                {
                    case BACnetEnums.BACnetPDU.SEGMENT_ACK:
                    {
                        // A segment ack sends the invoke id, sequence number and window size, and
                        // always in that order.
                        tmpBuffer.Add(_InvokeID);
                        tmpBuffer.Add(_SequenceNumber);
                        tmpBuffer.Add(_WindowSize);
                        tmpBuffer.Add(_ServiceChoice);
                        tmpBuffer.AddRange(_serviceRequest.Pack());
                        break;
                    }

                    case BACnetEnums.BACnetPDU.ERROR:
                    {
                        tmpBuffer.Add(_InvokeID);
                        tmpBuffer.Add(_ServiceChoice);
                        tmpBuffer.AddRange(_serviceRequest.Pack());
                        break;
                    }
                }
            }
            else
            {
                switch (pduType)
                {
                    case BACnetEnums.BACnetPDU.REJECT:
                    {
                        tmpBuffer.Add(_InvokeID);
                        tmpBuffer.Add(_ReasonCode);
                        break;
                    }

                    case BACnetEnums.BACnetPDU.ABORT:
                    {
                        tmpBuffer.Add(_InvokeID);
                        tmpBuffer.Add(_ReasonCode);
                        break;
                    }
                }
            }
            return tmpBuffer.ToArray();
        }

        /// <summary>
        /// Expands an byte buffer array, from the specified offset to see if this APDU looks valid, including all
        /// sub tags. 
        /// </summary>
        /// <param name="DataArray">The buffer to expand from</param>
        /// <param name="Offset">The Offset in the buffer to start scanning.</param>
        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            // Init runs first so that no field or tag from an earlier decode survives. It also
            // replaces the ServiceRequest list, so any reference taken before this call keeps the
            // old tags.
            Init();
            // Each toByte call reads from Offset and moves it forward, so the field reads below
            // must follow the wire order exactly.
            _pduFlags = BufferExpand.toByte(ref DataArray, ref Offset);
            var xPduType = PduType;

            if ((int)xPduType <= 48)
            {
                switch (xPduType)
                {
                    case BACnetEnums.BACnetPDU.CONFIRMED_REQUEST:
                    {
                        _SEGMaxResp = BufferExpand.toByte(ref DataArray, ref Offset);
                        _InvokeID = BufferExpand.toByte(ref DataArray, ref Offset);
                        // SEG is taken from the flags octet just read, so the optional sequence
                        // and window octets are read only for segmented requests.
                        if (SEG)
                        {
                            _SequenceNumber = BufferExpand.toByte(ref DataArray, ref Offset);
                            _WindowSize = BufferExpand.toByte(ref DataArray, ref Offset);
                        }
                        _ServiceChoice = BufferExpand.toByte(ref DataArray, ref Offset);
                        // Tag expansion goes on from the current Offset until the buffer ends.
                        // That means the tags are expected to run to the end of the message.
                        _serviceRequest.Expand(ref DataArray, ref Offset);
                        break;
                    }

                    case BACnetEnums.BACnetPDU.UNCONFIRMED_REQUEST:
                    {
                        _ServiceChoice = BufferExpand.toByte(ref DataArray, ref Offset);
                        _serviceRequest.Expand(ref DataArray, ref Offset);
                        break;
                    }

                    case BACnetEnums.BACnetPDU.SIMPLE_ACK:
                    {
                        _InvokeID = BufferExpand.toByte(ref DataArray, ref Offset);
                        _ServiceChoice = BufferExpand.toByte(ref DataArray, ref Offset);
                        break;
                    }

                    case BACnetEnums.BACnetPDU.COMPLEX_ACK:
                    {
                        _InvokeID = BufferExpand.toByte(ref DataArray, ref Offset);
                        _ServiceChoice = BufferExpand.toByte(ref DataArray, ref Offset); // service ACK choice
                        _serviceRequest.Expand(ref DataArray, ref Offset);
                        break;
                    }
                }
            }
            else if ((int)xPduType <= 80)
            {
                switch (xPduType)
                {
                    case BACnetEnums.BACnetPDU.SEGMENT_ACK:
                    {
                        _InvokeID = BufferExpand.toByte(ref DataArray, ref Offset);
                        _SequenceNumber = BufferExpand.toByte(ref DataArray, ref Offset);
                        _WindowSize = BufferExpand.toByte(ref DataArray, ref Offset);
                        _ServiceChoice = BufferExpand.toByte(ref DataArray, ref Offset);
                        _serviceRequest.Expand(ref DataArray, ref Offset);
                        break;
                    }

                    case BACnetEnums.BACnetPDU.ERROR:
                    {
                        _InvokeID = BufferExpand.toByte(ref DataArray, ref Offset);
                        _ServiceChoice = BufferExpand.toByte(ref DataArray, ref Offset);
                        _serviceRequest.Expand(ref DataArray, ref Offset);
                        break;
                    }
                }
            }
            else
            {
                switch (xPduType)
                {
                    case BACnetEnums.BACnetPDU.REJECT:
                    {
                        _InvokeID = BufferExpand.toByte(ref DataArray, ref Offset);
                        // Reject and abort both store their octet in the shared reason field.
                        _ReasonCode = BufferExpand.toByte(ref DataArray, ref Offset);
                        break;
                    }

                    case BACnetEnums.BACnetPDU.ABORT:
                    {
                        _InvokeID = BufferExpand.toByte(ref DataArray, ref Offset);
                        _ReasonCode = BufferExpand.toByte(ref DataArray, ref Offset);
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// A List of Service Tags.
    /// </summary>
    public class ServiceTagList : Framing.IPackable, Buffers.IBufferExpander
    {
        private List<ServiceTag> _list;
        private sbyte _Context;

        /// Constructor
        public ServiceTagList()
        {
            // A context of -1 marks a list that is not inside any context tag. Such a list only
            // stops at a closing tag whose ContextTag is also -1, or at the end of the buffer.
            _Context = -1;
            _list = new List<ServiceTag>();
        }

        /// <summary>
        /// The List of ServiceTags generated
        /// </summary>
        public List<ServiceTag> List
        {
            get { return _list; }
            // The setter replaces the list reference. Later Add calls then change the list the
            // caller passed in.
            set { _list = value; }
        }

        /// If the ServiceTag array is WITHIN an context of a base tag, set it here, in ordedr to pack the entire context box correctly.
        /// <see cref="ServiceTag.ContextTag"/>.
        public sbyte context
        {
            get
            {
                return _Context;
            }
            set
            {
                _Context = value;
            }
        }

        /// Add a ServiceTag to the ServiceTag List
        public void Add(ServiceTag Tag)
        {
            _list.Add(Tag);
        }

        /// <summary>
        /// Add another ServiceTagList to the ServiceTagList, joining the two.
        /// </summary>
        /// <param name="TagList"></param>
        public void AddRange(ServiceTagList TagList)
        {
            // Tags are appended in the order of the other list. The other list itself is left as
            // it was.
            _list.AddRange(TagList.List);
        }

        /// <summary>
        /// The count of ServiceTags in this list.
        /// </summary>
        /// <returns>The Count of service tags</returns>
        public int Count()
        {
            return _list.Count<ServiceTag>();
        }

        /// Pack the information in the ServiceTagList into an byte list.
        /// <returns>An BACnet byte array of the information in this list</returns>
        public byte[] Pack()
        {
            List<byte> tmpBuffer = new List<byte>();

            // Tags are packed in list order with nothing between them, so the order of the list is
            // the order on the wire.
            foreach (ServiceTag Tag in _list)
            {
                tmpBuffer.AddRange(Tag.Pack());
            }
            return tmpBuffer.ToArray();
        }

        /// Expand the byte array from a starting index, and add the Tags contained in the entry
        /// <param name="DataArray">byte array of buffer to expand.</param>
        /// <param name="Offset">Startting Offset to search from.</param>
        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            ServiceTag Tag;
            // The loop ends only when the buffer is used up or a matching closing tag is found.
            // The closing tag itself is read but not stored.
            while (true) //if offset past the end envent closed, eject.
            {
                // This checks before each tag, so an empty remainder gives an empty list rather
                // than an error.
                if (DataArray.Length <= Offset) break;

                // Each tag is decoded with context -1. Its ContextTag is then whatever the decoded
                // octets give.
                Tag = new ServiceTag(-1);
                Tag.Expand(ref DataArray, ref Offset);

                if (Tag.isClosing)
                {
                    // A closing tag for a different context is skipped and scanning goes on, so
                    // only this list's own context ends it.
                    if (_Context == Tag.ContextTag) break;
                }
                else
                {
                    // Every tag that is not a closing tag is kept in the flat list in the order it
                    // was read.
                    _list.Add(Tag);
                }
            }
        }
    }
}
