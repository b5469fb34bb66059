// Stand-in for the OPC UA .NET stack: the 32-bit status code (severity in the top two bits,
// sub-code in the next fourteen) and the named codes this tree uses, with their standard values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;

namespace Opc.Ua
{
    [DataContract(Namespace = Namespaces.OpcUaXsd)]
    public struct StatusCode : IComparable, IFormattable
    {
        private const uint SeverityMask = 0xC0000000;
        private const uint SeverityUncertain = 0x40000000;
        private const uint SeverityBad = 0x80000000;

        public StatusCode(uint code) { Code = code; }

        [DataMember]
        public uint Code { get; set; }

        /// <summary>The code without its info bits (the lower sixteen).</summary>
        public uint CodeBits => Code & 0xFFFF0000;

        public static bool IsGood(StatusCode code) => (code.Code & SeverityMask) == 0;
        public static bool IsNotGood(StatusCode code) => !IsGood(code);
        public static bool IsBad(StatusCode code) => (code.Code & SeverityBad) != 0;
        public static bool IsNotBad(StatusCode code) => !IsBad(code);
        public static bool IsUncertain(StatusCode code) => (code.Code & SeverityMask) == SeverityUncertain;
        public static bool IsNotUncertain(StatusCode code) => !IsUncertain(code);

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            string name = StatusCodes.GetBrowseName(CodeBits);
            if (name == null)
                return string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", Code);
            return (Code & 0xFFFF) == 0 ? name : string.Format(CultureInfo.InvariantCulture, "{0} [{1:X4}]", name, Code & 0xFFFF);
        }

        public int CompareTo(object obj) => Code.CompareTo(obj is StatusCode s ? s.Code : Convert.ToUInt32(obj, CultureInfo.InvariantCulture));
        public override bool Equals(object obj) => obj is StatusCode s ? s.Code == Code : obj is uint u && u == Code;
        public override int GetHashCode() => Code.GetHashCode();

        public static bool operator ==(StatusCode a, StatusCode b) => a.Code == b.Code;
        public static bool operator !=(StatusCode a, StatusCode b) => a.Code != b.Code;
        public static bool operator ==(StatusCode a, uint b) => a.Code == b;
        public static bool operator !=(StatusCode a, uint b) => a.Code != b;
        public static implicit operator StatusCode(uint code) => new StatusCode(code);
        public static explicit operator uint(StatusCode code) => code.Code;
    }

    [CollectionDataContract(Name = "ListOfStatusCode", Namespace = Namespaces.OpcUaXsd, ItemName = "StatusCode")]
    public class StatusCodeCollection : List<StatusCode>
    {
        public StatusCodeCollection() { }
        public StatusCodeCollection(IEnumerable<StatusCode> collection) : base(collection) { }
    }

    /// <summary>The named status codes (values as the OPC UA specification numbers them).</summary>
    public static class StatusCodes
    {
        public const uint Good = 0x00000000;
        public const uint Bad = 0x80000000;

        public const uint BadInternalError = 0x80020000;
        public const uint BadEncodingError = 0x80060000;
        public const uint BadTimeout = 0x800A0000;
        public const uint BadServiceUnsupported = 0x800B0000;
        public const uint BadServerNotConnected = 0x800D0000;
        public const uint BadServerHalted = 0x800E0000;
        public const uint BadNothingToDo = 0x800F0000;
        public const uint BadTooManyOperations = 0x80100000;
        public const uint BadSecurityChecksFailed = 0x80130000;
        public const uint BadCertificateInvalid = 0x80120000;
        public const uint BadCertificateTimeInvalid = 0x80140000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadSessionIdInvalid = 0x80250000;
        public const uint BadSessionClosed = 0x80260000;
        public const uint BadSessionNotActivated = 0x80270000;
        public const uint BadSubscriptionIdInvalid = 0x80280000;
        public const uint BadAttributeIdInvalid = 0x80350000;
        public const uint BadDataEncodingUnsupported = 0x80390000;
        public const uint BadNotReadable = 0x803A0000;
        public const uint BadNotWritable = 0x803B0000;
        public const uint BadNotFound = 0x803E0000;
        public const uint BadNotImplemented = 0x80400000;
        public const uint BadMonitoredItemIdInvalid = 0x80420000;
        public const uint BadMonitoredItemFilterUnsupported = 0x80440000;
        public const uint BadFilterNotAllowed = 0x80450000;
        public const uint BadEventFilterInvalid = 0x80470000;
        public const uint BadBrowseDirectionInvalid = 0x804D0000;
        public const uint BadNoMatch = 0x806F0000;
        public const uint BadHistoryOperationInvalid = 0x80710000;
        public const uint BadHistoryOperationUnsupported = 0x80720000;
        public const uint BadWriteNotSupported = 0x80730000;
        public const uint BadTcpEndpointUrlInvalid = 0x80830000;
        public const uint BadConfigurationError = 0x80890000;
        public const uint BadNotConnected = 0x808A0000;
        public const uint BadConnectionClosed = 0x80AE0000;
        public const uint BadInvalidState = 0x80AF0000;
        public const uint BadTooManyArguments = 0x80E50000;
        public const uint BadNotExecutable = 0x81110000;
        public const uint BadUnexpectedError = 0x80010000;
        public const uint BadResourceUnavailable = 0x80040000;
        public const uint BadCommunicationError = 0x80050000;
        public const uint BadDecodingError = 0x80070000;
        public const uint BadShutdown = 0x800C0000;
        public const uint BadUserAccessDenied = 0x801F0000;
        public const uint BadIdentityTokenInvalid = 0x80200000;
        public const uint BadIdentityTokenRejected = 0x80210000;
        public const uint BadWaitingForInitialData = 0x80320000;
        public const uint BadNodeIdInvalid = 0x80330000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadIndexRangeInvalid = 0x80360000;
        public const uint BadIndexRangeNoData = 0x80370000;
        public const uint BadOutOfRange = 0x803C0000;
        public const uint BadNotSupported = 0x803D0000;
        public const uint BadContinuationPointInvalid = 0x804A0000;
        public const uint BadNodeIdRejected = 0x805D0000;
        public const uint BadTypeMismatch = 0x80740000;
        public const uint BadMethodInvalid = 0x80750000;
        public const uint BadArgumentsMissing = 0x80760000;
        public const uint BadOutOfService = 0x808D0000;
        public const uint BadConditionAlreadyDisabled = 0x80980000;
        public const uint BadEventIdUnknown = 0x809A0000;
        public const uint BadNoData = 0x809B0000;
        public const uint BadEntryExists = 0x809F0000;
        public const uint BadNoEntryExists = 0x80A00000;
        public const uint BadInvalidArgument = 0x80AB0000;
        public const uint BadEventNotAcknowledgeable = 0x80BB0000;
        public const uint BadConditionAlreadyEnabled = 0x80CC0000;
        public const uint BadConditionBranchAlreadyAcked = 0x80CF0000;
        public const uint BadConditionBranchAlreadyConfirmed = 0x80D00000;
        public const uint BadAggregateNotSupported = 0x80D50000;
        public const uint BadAggregateInvalidInputs = 0x80D60000;
        public const uint BadBoundNotFound = 0x80D70000;
        public const uint BadConditionAlreadyShelved = 0x80E10000;
        public const uint BadConditionNotShelved = 0x80E20000;

        public const uint GoodNoData = 0x00A50000;
        public const uint GoodEntryInserted = 0x00A20000;
        public const uint GoodEntryReplaced = 0x00A30000;
        public const uint GoodCallAgain = 0x00A90000;
        public const uint UncertainLastUsableValue = 0x40900000;
        public const uint UncertainSubstituteValue = 0x40910000;
        public const uint UncertainInitialValue = 0x40920000;

        /// <summary>
        /// Not a code of the specification: the tree ORs it into Bad to mark tags of a disabled
        /// driver, so it is the "not supported" sub-code without severity bits.
        /// </summary>
        public const uint SourceNotSupported = BadNotSupported & ~Bad;

        private static Dictionary<uint, string> names;

        /// <summary>The name of a code defined above; null when it has none.</summary>
        public static string GetBrowseName(uint code)
        {
            if (names == null)
            {
                var table = new Dictionary<uint, string>();
                foreach (FieldInfo field in typeof(StatusCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    uint value = (uint)field.GetValue(null);
                    if (!table.ContainsKey(value))
                        table[value] = field.Name;
                }
                names = table;
            }
            string name;
            return names.TryGetValue(code, out name) ? name : null;
        }
    }
}
