/*
 * Connects an IEC 60870-5-104 implementation to the CommunicationDriver base. Init goes ahead only
 * when the "DoubleMaster" module check passes. Driver settings are read from and written to the
 * database through an XPO UnitOfWork as a single settings record. Factory methods turn typed
 * settings into channel, station and tag objects and reject settings of any other type.
 * GetDriverErrorInfo maps driver error codes to OPC UA status codes and resource messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using IEC60870_5_104.Configuration;
using IEC60870_5_104.Properties;
using MSZ;
using Opc.Ua;

// ReSharper disable once CheckNamespace
namespace IEC60870_5_104
{
    public class IEC60870_5_104Driver : CommunicationDriver
    {
        public IEC60870_5_104Driver()
        {
        }

        public override bool Init(string strSettingPath, bool isProtected, Guid protectionCode)
        {
            // A missing "DoubleMaster" module throws LicenseOptionMissingException rather than
            // returning false, so the caller must handle the exception.
            if (MSZView.GetModules("DoubleMaster", null))
            {
                return base.Init(strSettingPath, isProtected, protectionCode);
            }
            else
            throw new LicenseOptionMissingException("DoubleMaster");
        }
        /// <summary>
        /// Loads settings from database.
        /// </summary>
        /// <param name="idl">Data layer used for loading operation.</param>
        /// <returns>Whether driver settings load successfully.</returns>
        public override bool LoadDriverSettings(IDataLayer idl)
        {
            var result = false;
            // The loaded settings are handed to LoadDriverSettings(DriverSettings) while the unit
            // of work is still open; it is disposed when this block ends.
            using (var uow = new UnitOfWork(idl))
            {
                try
                {
                    var xpQuery = new XPQuery<IEC60870_5_104DriverSettings>(uow);
                    // Single throws InvalidOperationException when the table holds no settings row
                    // or more than one, so both cases end in the catch below. Select(tag => tag)
                    // returns each row unchanged.
                    LoadDriverSettings(xpQuery.AsParallel().Select(tag => tag).Single());
                    result = true;
                }
                catch (InvalidOperationException e)
                {
                    // The error text is logged and defaults are loaded. Result is set to true here
                    // too, so the method reports success with either stored or default settings.
                    // Exceptions of any other type leave the method.
                    OnSystemEvent(null, string.Format(Resources.ErrorLoadingDriverSettings, e.Message), EventSeverity.Min);
                    LoadDefaultSettings();
                    result = true;
                }
            }

            return result;
        }

        public override void LoadDriverSettings(DriverSettings settings)
        {
            // The base class loads the settings before the type check, so a settings object of the
            // wrong type has already reached the base when the ArgumentException is thrown.
            base.LoadDriverSettings(settings);

            if (!(settings is IEC60870_5_104DriverSettings))
                throw new ArgumentException(Resources.NotValidSettingType);
        }
        /// <summary>
        /// Saves collection of settings to database.
        /// </summary>
        /// <param name="idl">Data layer used for saving operation.</param>
        public override void SaveDriverSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                var xpQuery = new XPQuery<IEC60870_5_104DriverSettings>(uow);
                var settings = xpQuery.AsParallel().Select(tag => tag).ToList();

                // With no stored row, a new settings object is created in this unit of work, so
                // the first save inserts a record. With several rows, only the first in query
                // order is written.
                if (settings.Count == 0)
                {
                    settings.Add(new IEC60870_5_104DriverSettings(uow));
                }

                SaveDriverSettings(settings[0]);

                // Commit stores what SaveDriverSettings wrote into settings[0]. Without it, the
                // changes are dropped when the unit of work is disposed.
                uow.CommitChanges();
            }
        }

        public override void SaveDriverSettings(DriverSettings settings)
        {
            base.SaveDriverSettings(settings);

            // As in loading, the base saves first and the type check runs afterwards.
            if (!(settings is IEC60870_5_104DriverSettings))
                    throw new ArgumentException(Resources.NotValidSettingType);
        }

        /// <summary>
        /// Creates communication channel.
        /// </summary>
        /// <param name="settings">Set of settings used for creation of channel.</param>
        /// <returns>Channel object.</returns>
        public override Channel CreateChannel(ChannelSettings settings)
        {
            // "as" gives null both for a null argument and for settings of another type, and both
            // are rejected.
            var info = settings as IEC60870_5_104ChannelSettings;
            if (info == null)
                throw new ArgumentException(Resources.InvalidChannelSettings);

            return new IEC60870_5_104Channel(this, info);
        }
        /// <summary>
        /// Creates communication station.
        /// </summary>
        /// <param name="settings">Set of settings used for creation of station.</param>
        /// <returns>Station object.</returns>
        public override Station CreateStation(StationSettings settings)
        {
            // Same pattern as CreateChannel: only IEC60870_5_104StationSettings are accepted, and
            // the new station is given this driver.
            var info = settings as IEC60870_5_104StationSettings;
            if (info == null)
                throw new ArgumentException(Resources.InvalidStationSettings);

            return new IEC60870_5_104Station(this, info);
        }

        public override Tag CreateTag(TagDefinition tagtoAdd)
        {
            // No type check is done here; any TagDefinition becomes an IEC60870_5_104Tag.
            return new IEC60870_5_104Tag(tagtoAdd);
        }

        public override Tag CreateTag(TagDefinition tagtoAdd, uint byteoffset, uint bitoffset)
        {
            // This overload also passes the byte and bit offsets into the tag.
            return new IEC60870_5_104Tag(tagtoAdd, byteoffset, bitoffset);
        }

        public override TagSettings CreateTagSettings(Session session, Tag tag)
        {
            // The tag is only checked for type. The result is a plain TagSettings, not a
            // driver-specific type.
            var info = tag as IEC60870_5_104Tag;
            if (info == null)
                throw new ArgumentException(Resources.InvalidTagSettings);

            return new TagSettings(session, tag);
        }
        /// <summary>
        /// AddDynamics leaves out, with a system event, each tag whose information object does not
        /// parse or cannot be linked as its settings say (IEC60870_5_104DynTagSettings.Validate).
        /// </summary>
        protected override DynTagSettings CreateDynTagSettings()
        {
            return new IEC60870_5_104DynTagSettings();
        }

        protected override string ValidateDynTagSettings(DynTagSettings settings, TagDefinition tag)
        {
            // The unchecked cast expects the object made by CreateDynTagSettings; any other type
            // throws InvalidCastException. The returned string is what Validate reports for these
            // settings.
            return ((IEC60870_5_104DynTagSettings)settings).Validate();
        }

        /// <summary>
        /// Determines whether driver allows prototype split (i.e. specifying of specific tag settings to individual driver tags).
        /// </summary>
        /// <returns>True if driver allows splitting, false otherwise.</returns>
        public override bool IsPrototypeSplitEnabled()
        {
            // Returning true allows tag settings to be specified for individual driver tags.
            return true;
        }

        #region Change settings

        /// <summary>
        /// Loads change settings from database.
        /// </summary>
        /// <param name="idl">Data layer used for loading operation.</param>
        /// <returns>Collection of loaded settings.</returns>
        public override List<ChangeTag> LoadChangeSettings(IDataLayer idl)
        {
            using (var uow = new UnitOfWork(idl))
            {
                var xpQuery = new XPQuery<IEC60870_5_104ChangeTag>(uow);
                // ToList runs the query before the unit of work is disposed, so the list holds
                // every stored change tag; an empty table gives an empty list.
                return new List<ChangeTag>(xpQuery.ToList());
            }
        }

        #endregion

        /// <summary>
        /// Retrieves error code description.
        /// </summary>
        /// <param name="errorcode">Error code.</param>
        /// <param name="quality">Quality for specified error code.</param>
        /// <param name="error">Resulting error code description.</param>
        public override void GetDriverErrorInfo(int errorcode, out uint quality, out string error)
        {
            // The base fills quality and error first. Codes not listed below keep those base
            // values through the default case.
            base.GetDriverErrorInfo(errorcode, out quality, out error);
            // Casting an int to an enum does not check the value; a number that matches no member
            // falls through to default.
            var erError = (IEC60870_5_104ErrorCodes)errorcode;
            switch (erError)
            {
                case IEC60870_5_104ErrorCodes.ErrorConnectionBroken:
                    quality = StatusCodes.BadCommunicationError;
                    error = Resources.ErrorConnectionBroken;
                    break;
                case IEC60870_5_104ErrorCodes.unknown_common_address_of_ASDU:
                    quality = StatusCodes.BadCommunicationError;
                    error = Resources.unknown_common_address_of_ASDU;
                    break;
                case IEC60870_5_104ErrorCodes.ErrorTxWrite:
                    quality = StatusCodes.BadCommunicationError;
                    error = Resources.ErrorTxWrite;
                    break;
                case IEC60870_5_104ErrorCodes.ErrorWriteException:
                    // Only ErrorWriteException maps to BadUnexpectedError; every other listed code
                    // gives BadCommunicationError.
                    quality = StatusCodes.BadUnexpectedError;
                    error = Resources.ErrorWriteException;
                    break;
                case IEC60870_5_104ErrorCodes.ErrorRxRead:
                    quality = StatusCodes.BadCommunicationError;
                    error = Resources.ErrorRxRead;
                    break;
                case IEC60870_5_104ErrorCodes.cause_of_transmission_pn:
                    quality = StatusCodes.BadCommunicationError;
                    error = Resources.cause_of_transmission_pn;
                    break;
                case IEC60870_5_104ErrorCodes.unknown_cause_of_transmission:
                    quality = StatusCodes.BadCommunicationError;
                    error = Resources.unknown_cause_of_transmission;
                    break;
                case IEC60870_5_104ErrorCodes.unknown_information_object_address:
                    quality = StatusCodes.BadCommunicationError;
                    error = Resources.unknown_information_object_address;
                    break;
                case IEC60870_5_104ErrorCodes.unknown_type_identification:
                    quality = StatusCodes.BadCommunicationError;
                    error = Resources.unknown_type_identification;
                    break;
                default:
                    break;
            }
        }
    }
}
