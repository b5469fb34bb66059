using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using IpDriverCodeBase;
using Opc.Ua;
using SNMP.Properties;
using SNMP.UdpReceive;

namespace SNMP
{
    /// <summary>
    /// The SNMP driver: SNMPChannelSettings make polling channels (SNMPChannel), plain
    /// UdpChannelSettings a trap and inform listener (SnmpTrapChannel), which hands what it
    /// receives to the driver (PassMessageToChannel).
    /// </summary>
    public class SNMPDriver : CommunicationDriver
    {
        /// <summary>Names of the error statuses 1 to 18 in the resources (SNMPErrorStatus...).</summary>
        private static readonly string[] ErrorStatusNames =
        {
            "UNKNOWN", "TOOBIG", "NOSUCHNAME", "BADVALUE", "READONLY", "GENERR", "NOACCESS", "WRONGTYPE", "WRONGLENGTH", "WRONGENCODING",
            "WRONGVALUE", "NOCREATION", "INCONSISTENTVALUE", "RESOURCEUNAVAILABLE", "COMMITFAILED", "UNDOFAILED", "AUTHORIZATIONERROR",
            "NOTWRITABLE", "INCONSISTENTNAME"
        };

        public override bool LoadDriverSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                try
                {
                    // Single() throws when there is no settings row or more than one: the driver
                    // then runs on defaults.
                    LoadDriverSettings(new XPQuery<SNMPDriverSettings>(uow).Single());
                }
                catch (InvalidOperationException ex)
                {
                    OnSystemEvent(null, string.Format(Resources.ErrorLoadingDriverSettings, ex.Message), EventSeverity.Min);
                    LoadDefaultSettings();
                }
                return true;
            }
        }

        public override void SaveDriverSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                SNMPDriverSettings settings = new XPQuery<SNMPDriverSettings>(uow).FirstOrDefault() ?? new SNMPDriverSettings(uow);
                SaveDriverSettings(settings);
                uow.CommitChanges();
            }
        }

        public override Channel CreateChannel(ChannelSettings settings)
        {
            if (settings is SNMPChannelSettings)
                return new SNMPChannel(this, (SNMPChannelSettings)settings);
            if (settings is UdpChannelSettings)
                return new SnmpTrapChannel(this, (UdpChannelSettings)settings);
            throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongChannelType);
        }

        public override Station CreateStation(StationSettings settings)
        {
            var stationSettings = settings as SNMPStationSettings;
            if (stationSettings == null)
                throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongStationType);
            return new SNMPStation(this, stationSettings);
        }

        public override Tag CreateTag(TagDefinition tagtoAdd)
        {
            return new Tag(tagtoAdd);
        }

        public override Tag CreateTag(TagDefinition tagtoAdd, uint byteoffset, uint bitoffset)
        {
            return new Tag(tagtoAdd, byteoffset, bitoffset);
        }

        public override TagSettings CreateTagSettings(Session session, Tag tag)
        {
            return new TagSettings(session, tag);
        }

        /// <summary>Hands a received trap or inform to the polling channels, which set the tags of its variables.</summary>
        public void PassMessageToChannel(ReceivedPacket packet)
        {
            foreach (SNMPChannel channel in Channels.OfType<SNMPChannel>())
                channel.ProcessTrap(packet);
        }

        /// <summary>The driver's codes give BadCommunicationError with their text; SNMPErrorNonZeroErrorStatus + n the text of error status n.</summary>
        public override void GetDriverErrorInfo(int errorcode, out uint quality, out string error)
        {
            base.GetDriverErrorInfo(errorcode, out quality, out error);
            if (errorcode > (int)SNMPErrorCodes.SNMPErrorNonZeroErrorStatus)
            {
                int status = errorcode - (int)SNMPErrorCodes.SNMPErrorNonZeroErrorStatus;
                string name = ErrorStatusNames[status < ErrorStatusNames.Length ? status : 0];
                quality = StatusCodes.BadCommunicationError;
                error = string.Format(Resources.SNMPErrorNonZeroErrorStatus, Resources.ResourceManager.GetString("SNMPErrorStatus" + name, Resources.Culture));
            }
            else if (Enum.IsDefined(typeof(SNMPErrorCodes), errorcode))
            {
                quality = StatusCodes.BadCommunicationError;
                error = Resources.ResourceManager.GetString(((SNMPErrorCodes)errorcode).ToString(), Resources.Culture);
            }
        }
    }
}
