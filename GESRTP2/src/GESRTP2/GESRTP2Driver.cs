/*
 * Connects the GESRTP2 driver-specific types to the generic communication driver framework. Init
 * first checks a module licence through MSZView and only then runs the base initialisation. Driver
 * settings are read from and written to an XPO data layer inside a UnitOfWork, and both load and
 * save pass through typed overloads that call the base class and then reject settings of the wrong
 * type. Factory methods build channels, stations, tags and tag settings, accepting only this
 * driver's own types. Driver error codes are turned into an OPC UA quality and a localised
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using MSZ;
using Gesrtp2Driver;

namespace GESRTP2
{
    /// <summary>
    /// Communication driver entry point.
    /// </summary>
    public class GESRTP2Driver : CommunicationDriver
    {
        private const string LicenseModuleName = "";
        private const string LicenseOptionMissingMessage = "";
        private const string InvalidDriverSettingsMessage = "";
        private const string InvalidChannelSettingsMessage = "";
        private const string InvalidStationSettingsMessage = "";
        private const string InvalidTagMessage = "";

        /// <summary>
        /// Throws LicenseOptionMissingException when the module check fails, so base.Init is never
        /// reached and nothing is initialised for an unlicensed module.
        /// </summary>
        public override bool Init(string strSettingPath, bool isProtected, Guid protectionCode)
        {
            if (!MSZView.GetModules(LicenseModuleName, null))
                throw new LicenseOptionMissingException(LicenseOptionMissingMessage);

            return base.Init(strSettingPath, isProtected, protectionCode);
        }

        /// <summary>
        /// Returns true whenever it returns at all, because both the success path and the fallback
        /// set loaded. Exceptions other than InvalidOperationException propagate to the caller.
        /// </summary>
        public override bool LoadDriverSettings(IDataLayer idl)
        {
            bool loaded = false;

            using (var uow = new UnitOfWork(idl))
            {
                try
                {
                    // Single throws InvalidOperationException when there are zero rows or more
                    // than one row. Either case lands in the catch below, which logs the error and
                    // uses defaults.
                    GESRTP2DriverSettings settings = new XPQuery<GESRTP2DriverSettings>(uow).AsParallel().Single();
                    LoadDriverSettings(settings);
                    loaded = true;
                }
                catch (InvalidOperationException ex)
                {
                    OnSystemEvent(null, string.Format(Properties.Resources.ErrorLoadingDriverSettings, ex.Message), Opc.Ua.EventSeverity.Min);
                    LoadDefaultSettings();
                    loaded = true;
                }
            }

            return loaded;
        }

        /// <summary>
        /// The base class receives the settings before the type check, so it has already seen an
        /// object of the wrong type by the time the ArgumentException is thrown.
        /// </summary>
        public override void LoadDriverSettings(DriverSettings settings)
        {
            base.LoadDriverSettings(settings);

            if (!(settings is GESRTP2DriverSettings))
                throw new ArgumentException(InvalidDriverSettingsMessage);
        }

        /// <summary>
        /// Writes into the first stored settings row, or into a new one when the table is empty.
        /// The changes are persisted only by the CommitChanges call after the typed save has filled
        /// the object.
        /// </summary>
        public override void SaveDriverSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                List<GESRTP2DriverSettings> settingsList = new XPQuery<GESRTP2DriverSettings>(uow).AsParallel().ToList();

                if (settingsList.Count == 0)
                    settingsList.Add(new GESRTP2DriverSettings(uow));

                // When several rows exist, only the one at index 0 receives the values and the
                // others are left as they are.
                SaveDriverSettings(settingsList[0]);
                uow.CommitChanges();
            }
        }

        public override void SaveDriverSettings(DriverSettings settings)
        {
            base.SaveDriverSettings(settings);

            if (!(settings is GESRTP2DriverSettings))
                throw new ArgumentException(InvalidDriverSettingsMessage);
        }

        /// <summary>
        /// CreateChannel and CreateStation each throw ArgumentException unless they are given this
        /// driver's settings subclass, so the driver is never built with settings meant for another
        /// driver.
        /// </summary>
        public override Channel CreateChannel(ChannelSettings settings)
        {
            var channelSettings = settings as GESRTP2ChannelSettings;

            if (channelSettings == null)
                throw new ArgumentException(InvalidChannelSettingsMessage);

            return new GESRTP2Channel(this, channelSettings);
        }

        public override Station CreateStation(StationSettings settings)
        {
            var stationSettings = settings as GESRTP2StationSettings;

            if (stationSettings == null)
                throw new ArgumentException(InvalidStationSettingsMessage);

            return new GESRTP2Station(this, stationSettings);
        }

        public override Tag CreateTag(TagDefinition tagtoAdd)
        {
            return new GESRTP2Tag(tagtoAdd);
        }

        /// <summary>
        /// The byte and bit offsets are handed unchanged to the tag constructor, which places the
        /// tag within a larger block.
        /// </summary>
        public override Tag CreateTag(TagDefinition tagtoAdd, uint byteoffset, uint bitoffset)
        {
            return new GESRTP2Tag(tagtoAdd, byteoffset, bitoffset);
        }

        /// <summary>
        /// Rejects tags that were not created by this driver's CreateTag before building the
        /// framework TagSettings around them.
        /// </summary>
        public override TagSettings CreateTagSettings(Session session, Tag tag)
        {
            var driverTag = tag as GESRTP2Tag;

            if (driverTag == null)
                throw new ArgumentException(InvalidTagMessage);

            return new TagSettings(session, driverTag);
        }

        public override bool IsPrototypeSplitEnabled()
        {
            return true;
        }

        public override List<ChangeTag> LoadChangeSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                // ToList runs the query while the unit of work is still open, so the rows are
                // fetched before the using block disposes it.
                return new List<ChangeTag>(new XPQuery<GESRTP2ChangeTag>(uow).ToList());
            }
        }

        /// <summary>
        /// The base call fills quality and error first, so codes with no case below keep the base
        /// result. Every listed GESRTP2 code becomes BadCommunicationError together with its own
        /// resource message, for example ErrorReceiveNack returns
        /// Properties.Resources.ErrorReceiveNack.
        /// </summary>
        public override void GetDriverErrorInfo(int errorcode, out uint quality, out string error)
        {
            base.GetDriverErrorInfo(errorcode, out quality, out error);

            switch ((GESRTP2ErrorCodes)errorcode)
            {
                case GESRTP2ErrorCodes.ErrorUnexpectedInvokeId:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorUnexpectedInvokeId;
                    break;
                case GESRTP2ErrorCodes.ErrorTxWrite:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorTxWrite;
                    break;
                case GESRTP2ErrorCodes.ErrorUnexpectedCapabilities:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorUnexpectedCapabilities;
                    break;
                case GESRTP2ErrorCodes.ErrorUnexpectedWriteReply:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorUnexpectedWriteReply;
                    break;
                case GESRTP2ErrorCodes.ErrorUnexpectedReadReply:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorUnexpectedReadReply;
                    break;
                case GESRTP2ErrorCodes.ErrorReceiveFewData:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorReceiveFewData;
                    break;
                case GESRTP2ErrorCodes.ErrorNoRep:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorNoRep;
                    break;
                case GESRTP2ErrorCodes.ErrorReceiveNack:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorReceiveNack;
                    break;
                case GESRTP2ErrorCodes.ErrorRxRead:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorRxRead;
                    break;
                case GESRTP2ErrorCodes.ErrorUnexpectedConnectionReply:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorUnexpectedConnectionReply;
                    break;
                case GESRTP2ErrorCodes.ErrorUnexpectedMailSeq:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorUnexpectedMailSeq;
                    break;
                case GESRTP2ErrorCodes.ErrorUnexpectedPduType:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorUnexpectedPduType;
                    break;
                case GESRTP2ErrorCodes.ErrorUnexpectedSessionReply:
                    quality = Opc.Ua.StatusCodes.BadCommunicationError;
                    error = Properties.Resources.ErrorUnexpectedSessionReply;
                    break;
            }
        }
    }
}
