/*
 * Starts the Omron EtherNet/IP driver, loads and saves its settings, builds its channels, stations
 * and tags, and turns its error codes into status text. Startup checks a license module and throws
 * if it is missing, before the base driver is set up. Settings go through an XPO unit of work: one
 * settings record is read on load, and the first record, created if none exists, is written on
 * save. The create methods check that the settings or tag they get is of this driver's type before
 * wrapping it. Error translation lets the base class fill in defaults, then overrides them for
 * this driver's known codes and for flagged codes that carry a packed status.
 */
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;
using DriverBaseInterfaces;
using OmronEthernetIP.Properties;
using MSZ;
using Opc.Ua;
using DriverCodeBase;

namespace OmronEthernetIP
{
    public class OmronEthernetIPDriver : CommunicationDriver
    {  
        public OmronEthernetIPDriver() : base()
        {     
        }

        /// <summary>
        /// Returns whatever base.Init returns, but only after the license check passes. When the
        /// check fails, the exception stops Init before the base driver reads the settings path.
        /// </summary>
        public override bool Init(string strSettingPath, bool isProtected, Guid protectionCode)
        {
            // GetModules is asked for the module named by the OMRED_NAME constant. A false result
            // means the option is not licensed.
            if (!MSZView.GetModules(M3000DB.Constants.OntagetConstants.OMRED_NAME, null))
            {
                throw new LicenseOptionMissingException(DriverCodeBase.Properties.Resources.LicenseMissingExceptionDrivers);                
            }
            return base.Init(strSettingPath, isProtected, protectionCode);
        }

        /// <summary>
        /// Always returns true. A missing or ambiguous settings record is reported as a system
        /// event, and the driver falls back to defaults instead of failing to load.
        /// </summary>
        public override bool LoadDriverSettings(IDataLayer idl)
        {
            using (UnitOfWork uow = new UnitOfWork(idl))
            {
                try
                {
                    // Single throws InvalidOperationException when the table has no rows or more
                    // than one. Both cases go to the catch below, so exactly one stored record is
                    // required for saved settings to be used.
                    OmronEthernetIPDriverSettings s = (from dsetting in new XPQuery<OmronEthernetIPDriverSettings>(uow).AsParallel() select dsetting).Single();
                    // Goes to the DriverSettings overload, which applies the base settings and
                    // then checks the type.
                    LoadDriverSettings(s);
                    return true;
                }
                catch (InvalidOperationException e)
                {
                    // The event is logged at minimum severity with the exception message, and
                    // loading goes on with defaults.
                    OnSystemEvent(null, string.Format(OmronEthernetIP.Properties.Resources.ErrorLoadingDriverSettings, e.Message), EventSeverity.Min);
                    LoadDefaultSettings();
                    return true;
                }
            }
        }

        /// <summary>
        /// base.LoadDriverSettings runs before the type check. If the wrong settings type is
        /// passed, the base values have already been applied when the ArgumentException is thrown.
        /// </summary>
        public override void LoadDriverSettings(DriverSettings settings)
        {
            base.LoadDriverSettings(settings);
            if (!(settings is OmronEthernetIPDriverSettings))
            {
                throw new ArgumentException(OmronEthernetIP.Properties.Resources.WrongDriverSettingsType); 
            }
        }

        /// <summary>
        /// Writes the driver settings into the first stored record and commits. If the table is
        /// empty, a new record is created in the same unit of work, so the commit inserts it.
        /// </summary>
        public override void SaveDriverSettings(IDataLayer idl)
        {
            using (UnitOfWork uow = new UnitOfWork(idl))
            {
                // The query is materialized into a list so that the empty case can be handled by
                // adding a record. The records are returned in no particular order.
                List<OmronEthernetIPDriverSettings> settingslist = (from dsetting in new XPQuery<OmronEthernetIPDriverSettings>(uow).AsParallel() select dsetting).ToList();
                if (settingslist.Count ==0)
                {
                    settingslist.Add(new OmronEthernetIPDriverSettings(uow));
                }
                // Only the first record is written. Any other records in the table are left
                // unchanged.
                SaveDriverSettings(settingslist[0]);
                // Commits while the unit of work is still open; after the using block ends, any
                // unsaved changes are lost.
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// As with loading, the base class stores the settings before the type check, so a wrong
        /// type throws only after the base has written its values.
        /// </summary>
        public override void SaveDriverSettings(DriverSettings settings)
        {
            base.SaveDriverSettings(settings);
            if (!(settings is OmronEthernetIPDriverSettings))
            {
                throw new ArgumentException(OmronEthernetIP.Properties.Resources.WrongDriverSettingsType);
            }
        }

        /// <summary>
        /// The as-cast turns both null and a foreign settings type into null. Either case ends in
        /// the same ArgumentException, so a channel is only created from
        /// OmronEthernetIPChannelSettings.
        /// </summary>
        public override Channel CreateChannel(ChannelSettings settings)
        {
            OmronEthernetIPChannelSettings s = settings as OmronEthernetIPChannelSettings;
            if (s == null)
            {
                throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongChannelType);
            }
            return new OmronEthernetIPChannel(this, s);
        }

        /// <summary>
        /// Same rule as CreateChannel: only OmronEthernetIPStationSettings are accepted, and null
        /// or any other type throws ArgumentException.
        /// </summary>
        public override Station CreateStation(StationSettings settings)
        {
            OmronEthernetIPStationSettings s = settings as OmronEthernetIPStationSettings;
            if (s == null)
            {
                throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongStationType);
            }
            return new OmronEthernetIPStation(this, s);
        }

        /// <summary>
        /// No type check is needed here, because every TagDefinition is wrapped in a new
        /// OmronEthernetIPTag.
        /// </summary>
        public override Tag CreateTag(TagDefinition tagtoAdd)
        {            
            return new OmronEthernetIPTag(tagtoAdd);
        }

        /// <summary>
        /// The byte and bit offsets are passed to the tag unchanged. This method does not check
        /// their range.
        /// </summary>
        public override Tag CreateTag(TagDefinition tagtoAdd, uint byteoffset, uint bitoffset)
        {
            return new OmronEthernetIPTag(tagtoAdd, byteoffset, bitoffset);
        }

        /// <summary>
        /// Only tags built by this driver are accepted. A null tag or a tag from another driver
        /// throws ArgumentException instead of producing settings.
        /// </summary>
        public override TagSettings CreateTagSettings(Session session, Tag tag)
        {
            OmronEthernetIPTag omronTag = tag as OmronEthernetIPTag;
            if (omronTag == null)
            {
                throw new ArgumentException(DriverCodeBase.Properties.Resources.ExceptionWrongTagType);
            }
            // A plain TagSettings is returned for the session and tag. This driver adds no
            // tag-settings type of its own.
            return new TagSettings(session, omronTag);
        }

        /// <summary>
        /// Returns true unconditionally; this driver does not decide it per case.
        /// </summary>
        public override bool IsPrototypeSplitEnabled()
        {
            return true;
        }

        /// <summary>
        /// Returns every stored OmronEthernetIPChangeTag record, read in a unit of work that is
        /// created and disposed in this call.
        /// </summary>
        public override List<ChangeTag> LoadChangeSettings(IDataLayer idl)
        {
            using (UnitOfWork uow = new UnitOfWork(idl))
            {
                // ToList runs the query while the unit of work is still open. Running it lazily
                // after the using block would use a disposed session.
                return new List<ChangeTag>(new XPQuery<OmronEthernetIPChangeTag>(uow).ToList());
            }
        }

        /// <summary>
        /// Both out values are always assigned, because the base call sets them first. Codes that
        /// no branch below recognizes keep the base quality and text.
        /// </summary>
        public override void GetDriverErrorInfo(int errorcode, out uint quality, out string error)
        {
            base.GetDriverErrorInfo(errorcode, out quality, out error);
            // The int is cast directly to the enum, so any value can be compared against the named
            // codes, including values that are not defined in the enum.
            OmronEthernetIPErrorCodes errorEnum = (OmronEthernetIPErrorCodes)errorcode;
            switch (errorEnum)
            {
                // Every named case below gives BadCommunicationError and the resource string with
                // the same name. Only the message text differs from case to case.
                case OmronEthernetIPErrorCodes.ErrorRepTooLong:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorRepTooLong;
                    break;
                case OmronEthernetIPErrorCodes.ErrorRepTagSize:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorRepTagSize;
                    break;
                case OmronEthernetIPErrorCodes.ErrorUnknSTSCode:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorUnknSTSCode;
                    break;
                case OmronEthernetIPErrorCodes.ErrorEncapStatus1:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorEncapStatus1;
                    break;
                case OmronEthernetIPErrorCodes.ErrorRepStatus:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorRepStatus;
                    break;
                case OmronEthernetIPErrorCodes.ErrorPathSegmentError:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorPathSegmentError;
                    break;
                case OmronEthernetIPErrorCodes.ErrorRepSerNum:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorRepSerNum;
                    break;
                case OmronEthernetIPErrorCodes.ErrorEXTSTSCodeExt:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorEXTSTSCodeExt;
                    break;
                case OmronEthernetIPErrorCodes.ErrorOutOfSync:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorOutOfSync;
                    break;
                case OmronEthernetIPErrorCodes.ErrorEncapStatus3:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorEncapStatus3;
                    break;
                case OmronEthernetIPErrorCodes.ErrorStatusNotZero:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorStatusNotZero;
                    break;
                case OmronEthernetIPErrorCodes.ErrorUnknEncapStatus:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorUnknEncapStatus;
                    break;
                case OmronEthernetIPErrorCodes.ErrorRepTooShort:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorRepTooShort;
                    break;
                case OmronEthernetIPErrorCodes.ErrorWrongTransaction:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorWrongTransaction;
                    break;
                case OmronEthernetIPErrorCodes.ErrorEncapStatus65:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorEncapStatus65;
                    break;
                case OmronEthernetIPErrorCodes.ErrorRepDataType:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorRepDataType;
                    break;
                case OmronEthernetIPErrorCodes.ErrorWrongMRServiceReplyCode:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorWrongMRServiceReplyCode;
                    break;
                case OmronEthernetIPErrorCodes.ErrorWrongPCCCRespCode:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorWrongPCCCRespCode;
                    break;
                case OmronEthernetIPErrorCodes.ErrorUnknSTSEXTCode:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorUnknSTSEXTCode;
                    break;
                case OmronEthernetIPErrorCodes.ErrorRepSerCode:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorRepSerCode;
                    break;
                case OmronEthernetIPErrorCodes.ErrorNoRep:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorNoRep;
                    break;
                case OmronEthernetIPErrorCodes.ErrorEncapStatus2:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorEncapStatus2;
                    break;
                case OmronEthernetIPErrorCodes.ErrorEncapStatus64:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorEncapStatus64;
                    break;
                case OmronEthernetIPErrorCodes.ErrorMRStatus:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorMRStatus;
                    break;
                case OmronEthernetIPErrorCodes.ErrorEncapStatus69:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.ErrorEncapStatus69;
                    break;
                default:
                    // Checked before the bit decoding below, so an exact match with ErrorCipStatus
                    // always gets its own message, whatever bits that value contains.
                    if (errorEnum == OmronEthernetIPErrorCodes.ErrorCipStatus)
                    {
                        quality = (uint)StatusCodes.BadCommunicationError;
                        error = Resources.ErrorCipStatus;
                    }
                    else if ((errorcode & 0x10000000) != 0)
                    {
                        quality = (uint)StatusCodes.BadCommunicationError;
                        // Masking with 0xFFF00000 keeps the 0x1 flag nibble plus the next 8 bits,
                        // where a status byte sits. For example, 0x10518009 masks to 0x10500000
                        // and selects ErrorCipStatus05. If the byte has no case here, error keeps
                        // the base text.
                        switch (errorcode & 0xFFF00000)
                        {
                            case 0x10200000:
                                error = Resources.ErrorCipStatus02;
                                break;
                            case 0x10400000:
                                error = Resources.ErrorCipStatus04;
                                break;
                            case 0x10500000:
                                error = Resources.ErrorCipStatus05;
                                break;
                            case 0x10C00000:
                                error = Resources.ErrorCipStatus0C;
                                break;
                            case 0x11100000:
                                error = Resources.ErrorCipStatus11;
                                break;
                            case 0x11300000:
                                error = Resources.ErrorCipStatus13;
                                break;
                            case 0x11500000:
                                error = Resources.ErrorCipStatus15;
                                break;
                            case 0x11F00000:
                                error = Resources.ErrorCipStatus1F;
                                break;
                            case 0x12000000:
                                error = Resources.ErrorCipStatus20;
                                break;
                        }

                        // Bit 0x00010000 marks that an extended status is present in the low 16
                        // bits. Its text is appended to the message chosen above, not used in
                        // place of it.
                        if ((errorcode & 0x00010000) != 0)
                        {
                            quality = (uint)StatusCodes.BadCommunicationError;
                            // The 20-bit mask includes the 0x10000 flag, which is why every case
                            // starts with 1. For example, 0x10518009 gives 0x18009, and
                            // ErrorCipAddStatus8009 is appended after the ErrorCipStatus05 text.
                            switch ((errorcode & 0x000FFFFF))
                            {
                                case 0x10102:
                                    error += Resources.ErrorCipAddStatus102;
                                    break;
                                case 0x10104:
                                    error += Resources.ErrorCipAddStatus104;
                                    break;
                                case 0x11103:
                                    error += Resources.ErrorCipAddStatus1103;
                                    break;
                                case 0x12103:
                                    error += Resources.ErrorCipAddStatus2103;
                                    break;
                                case 0x12104:
                                    error += Resources.ErrorCipAddStatus2104;
                                    break;
                                case 0x18001:
                                    error += Resources.ErrorCipAddStatus8001;
                                    break;
                                case 0x18007:
                                    error += Resources.ErrorCipAddStatus8007;
                                    break;
                                case 0x18009:
                                    error += Resources.ErrorCipAddStatus8009;
                                    break;
                                case 0x1800F:
                                    error += Resources.ErrorCipAddStatus800F;
                                    break;
                                case 0x18010:
                                    error += Resources.ErrorCipAddStatus8010;
                                    break;
                                case 0x18011:
                                    error += Resources.ErrorCipAddStatus8011;
                                    break;
                                case 0x18017:
                                    error += Resources.ErrorCipAddStatus8017;
                                    break;
                                case 0x18018:
                                    error += Resources.ErrorCipAddStatus8018;
                                    break;
                                case 0x18021:
                                    error += Resources.ErrorCipAddStatus8021;
                                    break;
                                case 0x18022:
                                    error += Resources.ErrorCipAddStatus8022;
                                    break;
                                case 0x18023:
                                    error += Resources.ErrorCipAddStatus8023;
                                    break;
                                case 0x18024:
                                    error += Resources.ErrorCipAddStatus8024;
                                    break;
                                case 0x18025:
                                    error += Resources.ErrorCipAddStatus8025;
                                    break;
                                case 0x18027:
                                    error += Resources.ErrorCipAddStatus8027;
                                    break;
                                case 0x18028:
                                    error += Resources.ErrorCipAddStatus8028;
                                    break;
                                case 0x18029:
                                    error += Resources.ErrorCipAddStatus8029;
                                    break;
                                case 0x18031:
                                    error += Resources.ErrorCipAddStatus8031;
                                    break;
                                // An extended status with no case adds nothing, so the message
                                // stays as the general-status text, or the base text.
                                default:
                                    break;
                            }
                        }
                    }
                    // The flagged-code path never changes quality back. Unflagged codes that match
                    // no case keep both values set by the base call.
                    break;
            }            
        }
    }
}
