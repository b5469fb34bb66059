using System;
using System.Linq;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using Opc.Ua;
using BACnet.Properties;

namespace BACnet
{
    /// <summary>
    /// The BACnet/IP driver: each channel is a UDP port (BACnetChannel), each station a device
    /// reached at its host name, each tag a property of one of its objects (BACnetCommJob).
    /// </summary>
    public class BACnetDriver : CommunicationDriver
    {
        public override bool LoadDriverSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                try
                {
                    // Single() throws when there is no settings row or more than one: the driver
                    // then runs on defaults.
                    LoadDriverSettings(new XPQuery<BACnetDriverSettings>(uow).Single());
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
                BACnetDriverSettings settings = new XPQuery<BACnetDriverSettings>(uow).FirstOrDefault() ?? new BACnetDriverSettings(uow);
                SaveDriverSettings(settings);
                uow.CommitChanges();
            }
        }

        public override Channel CreateChannel(ChannelSettings settings)
        {
            var channelSettings = settings as BACnetChannelSettings;
            if (channelSettings == null)
                throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongChannelType);
            return new BACnetChannel(this, channelSettings);
        }

        public override Station CreateStation(StationSettings settings)
        {
            var stationSettings = settings as BACnetStationSettings;
            if (stationSettings == null)
                throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongStationType);
            return new BACnetStation(this, stationSettings);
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

        /// <summary>The driver's codes (BACnetErrorCodes) give BadCommunicationError and their text.</summary>
        public override void GetDriverErrorInfo(int errorcode, out uint quality, out string error)
        {
            base.GetDriverErrorInfo(errorcode, out quality, out error);
            if (Enum.IsDefined(typeof(BACnetErrorCodes), errorcode))
            {
                quality = StatusCodes.BadCommunicationError;
                error = Resources.ResourceManager.GetString(((BACnetErrorCodes)errorcode).ToString(), Resources.Culture);
            }
        }
    }
}
