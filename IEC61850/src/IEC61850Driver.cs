using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IEC61850.Properties;
using Opc.Ua;

namespace IEC61850
{
    /// <summary>
    /// The IEC 61850 client driver: channels to IEDs (MMS over ISO/TCP), a station per IED server,
    /// a job per tag reading or writing one MMS variable.
    /// </summary>
    public class IEC61850Driver : CommunicationDriver
    {
        public override bool LoadDriverSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                try
                {
                    LoadDriverSettings(new XPQuery<IEC61850DriverSettings>(uow).Single());
                }
                catch (InvalidOperationException e)
                {
                    OnSystemEvent(null, string.Format("{0}: {1}", Resources.ErrorLoadingDriverSettings, e.Message), EventSeverity.Min);
                    LoadDefaultSettings();
                }
            }
            return true;
        }

        public override void SaveDriverSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                IEC61850DriverSettings settings = new XPQuery<IEC61850DriverSettings>(uow).FirstOrDefault() ?? new IEC61850DriverSettings(uow);
                SaveDriverSettings(settings);
                uow.CommitChanges();
            }
        }

        public override Channel CreateChannel(ChannelSettings settings)
        {
            var info = settings as IEC61850ChannelSettings;
            if (info == null)
                throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongChannelType);
            return new IEC61850Channel(this, info);
        }

        public override Station CreateStation(StationSettings settings)
        {
            var info = settings as IEC61850StationSettings;
            if (info == null)
                throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongStationType);
            return new IEC61850Station(this, info);
        }

        public override Tag CreateTag(TagDefinition tagtoAdd)
        {
            return new IEC61850Tag(tagtoAdd);
        }

        public override Tag CreateTag(TagDefinition tagtoAdd, uint byteoffset, uint bitoffset)
        {
            return new IEC61850Tag(tagtoAdd, byteoffset, bitoffset);
        }

        public override TagSettings CreateTagSettings(Session session, Tag tag)
        {
            if (!(tag is IEC61850Tag))
                throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongTagType);
            return new TagSettings(session, tag);
        }

        public override List<ChangeTag> LoadChangeSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
                return new List<ChangeTag>(new XPQuery<IEC61850ChangeTag>(uow).ToList());
        }

        /// <summary>
        /// AddDynamics leaves out, with a system event, each tag whose data attribute does not parse
        /// or cannot be linked as its settings say (IEC61850DynTagSettings.Validate).
        /// </summary>
        protected override DynTagSettings CreateDynTagSettings()
        {
            return new IEC61850DynTagSettings();
        }

        protected override string ValidateDynTagSettings(DynTagSettings settings, TagDefinition tag)
        {
            return ((IEC61850DynTagSettings)settings).Validate(tag.Name ?? Convert.ToString(tag.NodeId));
        }

        /// <summary>
        /// The base quality and text of an error code; the texts of a reply that does not check
        /// out (PROTOCOL_ERROR), a timeout and an MMS data access error (from 10000) are the driver's.
        /// </summary>
        public override void GetDriverErrorInfo(int errorcode, out uint quality, out string error)
        {
            base.GetDriverErrorInfo(errorcode, out quality, out error);
            if (errorcode == IEC61850Protocol.PROTOCOL_ERROR)
                error = Resources.IEC61850ErrorParsing;
            else if (errorcode == (int)DriverErrorCodes.CommunicationTimeout)
                error = Resources.IEC61850ErrorTimeout;
            else if (errorcode >= 10000)
                error = Resources.IEC61850ErrorDataAccess;
        }
    }
}
