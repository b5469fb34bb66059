/*
 * Connects this driver to the CommunicationDriver framework. Init checks a license module before
 * base initialization runs. The IDataLayer overloads of LoadDriverSettings and SaveDriverSettings
 * read or write the stored MpiPcAdapterDriverSettings record through an XPO UnitOfWork, then pass
 * it to the typed overloads. Those overloads run the base logic and then require the driver's own
 * settings type. The Create methods turn typed channel, station and tag settings into this
 * driver's objects and reject other types with ArgumentException, while GetDriverErrorInfo lets
 * the base class fill quality and text before overriding them for the driver's own error codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using MpiPc.Driver;
using MpiPcAdapter.Properties;
using Opc.Ua;

namespace MpiPcAdapter
{
    public class MpiPcAdapterDriver : CommunicationDriver
    {
        /// <summary>
        /// Inits. Check licenses
        /// </summary>
        /// <param name="strSettingPath">The setting path.</param>
        /// <param name="isProtected">if set to <c>true</c> [is protected].</param>
        /// <param name="protectionCode">The protection code.</param>
        public override bool Init(string strSettingPath, bool isProtected, Guid protectionCode)
        {
            // The license check comes first, so when the module query returns false the exception
            // is thrown and base initialization never runs.
            if (!MSZ.MSZView.GetModules("UAADS", null))
            {
                throw new LicenseOptionMissingException(@"Missing License option for this driver.");
            }
            // Only reached after the license check passes; the base result is returned as it is.
            return base.Init(strSettingPath, isProtected, protectionCode);
        }

        /// <summary>
        /// Loads the driver settings.
        /// </summary>
        /// <param name="idl">The IDL.</param>
        public override bool LoadDriverSettings(IDataLayer idl)
        {
            var result = false;

            // Both the success path and the catch path break, so the body runs once; any exception
            // other than InvalidOperationException leaves the method uncaught.
            while (true)
            {
                using (var ssSettings = new UnitOfWork(idl))
                {
                    try
                    {
                        // Single throws InvalidOperationException when there is no stored settings
                        // record or more than one, which sends control to the fallback below.
                        var loadedSettings =
                            new XPQuery<MpiPcAdapterDriverSettings>(ssSettings).AsParallel().Select(tag => tag)
                                .Single();

                        // The stored record is already of the expected type, so the typed
                        // overload's type check passes here.
                        LoadDriverSettings(loadedSettings);
                        result = true;
                        break;
                    }
                    catch (InvalidOperationException ex)
                    {
                        OnSystemEvent(ObjectIds.Server,
                            string.Format(Resources.ErrorLoadingDriverSettings, ex.Message),
                            EventSeverity.Min);
                        // Missing or ambiguous stored settings are reported as a system event and
                        // replaced by defaults, so the method still returns true.
                        LoadDefaultSettings();
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the driver settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public override void LoadDriverSettings(DriverCodeBase.DriverSettings settings)
        {
            // The base class handles the settings before the type is checked, so a wrong type
            // throws only after base loading has run.
            base.LoadDriverSettings(settings);
            if (!(settings is MpiPcAdapterDriverSettings))
            {
                throw (new ArgumentException("Settings are not of expected type"));
            }
        }


        /// <summary>
        /// Saves the driver settings.
        /// </summary>
        /// <param name="idl">The IDL.</param>
        public override void SaveDriverSettings(IDataLayer idl)
        {
            using (var session = new UnitOfWork(idl))
            {
                // ToList lets an empty table be detected and, if needed, filled with a new record
                // in the same session.
                var loadedSettings =
                    new XPQuery<MpiPcAdapterDriverSettings>(session).AsParallel().Select(tag => tag).ToList();

                if (loadedSettings.Count == 0)
                {
                    // The new record belongs to this UnitOfWork, so the CommitChanges call below
                    // stores it.
                    loadedSettings.Add(new MpiPcAdapterDriverSettings(session));
                }

                // Only the first record is written, even when more than one exists.
                SaveDriverSettings(loadedSettings[0]);

                // Without this commit, changes made through the session are not persisted.
                session.CommitChanges();
            }
        }


        /// <summary>
        /// Saves the driver settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public override void SaveDriverSettings(DriverCodeBase.DriverSettings settings)
        {
            // Same order as loading: the base save runs first, then the type check.
            base.SaveDriverSettings(settings);
            if (!(settings is MpiPcAdapterDriverSettings))
            {
                throw (new ArgumentException("Settings are not of expected type"));
            }
        }


        /// <summary>
        /// Creates the channel.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>
        /// The driver specific instance of the object
        /// </returns>
        /// <exception cref="System.ArgumentException"></exception>
        public override Channel CreateChannel(ChannelSettings settings)
        {
            // The as cast yields null both for null input and for any other settings type, and
            // both cases end in ArgumentException.
            var castedsettings = settings as MpiPcAdapterChannelSettings;
            if (castedsettings == null)
            {
                throw (new ArgumentException("Settings are not of expected type"));
            }
            // The channel receives this driver instance as well as its typed settings.
            return new MpiPcChannel(this, castedsettings);
        }

        /// <summary>
        /// Creates the station.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public override Station CreateStation(StationSettings settings)
        {
            var castedsettings = settings as MpiPcAdapterStationSettings;
            if (castedsettings == null)
            {
                throw (new ArgumentException("Settings are not of expected type"));
            }
            // Stations of this driver are ConnectionInfo objects from the Connection namespace,
            // built with this driver and the typed settings.
            return new Connection.ConnectionInfo(this, castedsettings);
        }

        /// <summary>
        /// Creates the tag.
        /// </summary>
        /// <param name="tagtoAdd">The tagto add.</param>
        public override Tag CreateTag(TagDefinition tagtoAdd)
        {
            return new MpiPcAdapterTag(tagtoAdd);
        }

        /// <summary>
        /// Creates the tag.
        /// </summary>
        /// <param name="tagtoAdd">The tagto add.</param>
        /// <param name="byteoffset">The byteoffset.</param>
        /// <param name="bitoffset">The bitoffset.</param>
        public override Tag CreateTag(TagDefinition tagtoAdd, uint byteoffset, uint bitoffset)
        {
            // The byte and bit offsets are passed through unchanged to the tag.
            return new MpiPcAdapterTag(tagtoAdd, byteoffset, bitoffset);
        }

        /// <summary>
        /// Creates the tag settings.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="tag">The tag.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public override TagSettings CreateTagSettings(Session session, Tag tag)
        {
            var castedtag = tag as MpiPcAdapterTag;
            if (castedtag == null)
            {
                throw (new ArgumentException("Tag is not of expected type"));
            }
            // The check accepts only this driver's tag type, but the settings object created is
            // the shared TagSettings class.
            return new TagSettings(session, castedtag);
        }

        /// <summary>
        /// Returns true, prototype split is enabled for this driver.
        /// </summary>
        public override bool IsPrototypeSplitEnabled()
        {
            // Constant result; prototype splitting is enabled for this driver.
            return true;
        }

        /// <summary>
        /// Loads the ProtocolChangedTags from the given datalayer
        /// </summary>
        /// <param name="idl"></param>
        /// <returns>
        /// List of MpiPcAdapterChangeTag
        /// </returns>
        public override List<ChangeTag> LoadChangeSettings(IDataLayer idl)
        {
            using (var session = new UnitOfWork(idl))
            {
                // The list is built inside the using block, so the query runs while the UnitOfWork
                // is still open; when no change tags are stored, the result is an empty list.
                return
                    new List<ChangeTag>(new XPQuery<MpiPcAdapterChangeTag>(session).ToList());
            }
        }
        /// <summary>
        /// Gets the driver error information.
        /// </summary>
        /// <param name="errorcode">The errorcode.</param>
        /// <param name="quality">The quality.</param>
        /// <param name="error">The error.</param>
        public override void GetDriverErrorInfo(Int32 errorcode, out UInt32 quality, out string error)
        {
            // The base values act as the fallback: codes not handled below keep whatever quality
            // and text the base class set.
            base.GetDriverErrorInfo(errorcode, out quality, out error);
            // Any Int32 can be cast to the enum; values that match no member go to the default
            // branch.
            var errorcodecasted = (MpiPcAdapterErrorCodes)errorcode;
            switch (errorcodecasted)
            {
                // For example, an errorcode equal to IDS_CONNREFUSED yields quality
                // BadCommunicationError and the IDS_CONNREFUSED text from Resources; the other
                // listed codes follow the same pattern with their own resource strings.
                case MpiPcAdapterErrorCodes.IDS_CONNREFUSED:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_CONNREFUSED;
                    break;
                case MpiPcAdapterErrorCodes.IDS_NAK:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_NAK;
                    break;
                case MpiPcAdapterErrorCodes.IDS_PLCBCC:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_PLCBCC;
                    break;
                case MpiPcAdapterErrorCodes.IDS_ETXNOTRECEIVED:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_ETXNOTRECEIVED;
                    break;
                case MpiPcAdapterErrorCodes.IDS_UNRECOGNIZEDANSWER:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_UNRECOGNIZEDANSWER;
                    break;
                case MpiPcAdapterErrorCodes.IDS_TOOFEWDATA:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_TOOFEWDATA;
                    break;
                case MpiPcAdapterErrorCodes.IDS_WRITEFAILED:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_WRITEFAILED;
                    break;
                case MpiPcAdapterErrorCodes.IDS_ANSWERTOOSHORT:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_ANSWERTOOSHORT;
                    break;
                case MpiPcAdapterErrorCodes.IDS_WRONGSEQUENCE:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_WRONGSEQUENCE;
                    break;
                case MpiPcAdapterErrorCodes.IDS_WRONGSOURCE:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_WRONGSOURCE;
                    break;
                case MpiPcAdapterErrorCodes.IDS_WRONGDESTINATION:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_WRONGDESTINATION;
                    break;
                case MpiPcAdapterErrorCodes.IDS_RETURNEDERR:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_RETURNEDERR;
                    break;
                // This code leaves quality and error as the base class set them.
                case MpiPcAdapterErrorCodes.IDS_UNEXPEXTEDCHARRECEIVED:
                    break;
                case MpiPcAdapterErrorCodes.IDS_ERRDEVICEWRITE:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_ERRDEVICEWRITE;
                    break;

                case MpiPcAdapterErrorCodes.IDS_SERIALREADFAILED:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_SERIALREADFAILED;
                    break;
                case MpiPcAdapterErrorCodes.IDS_TOOMANYCONNECTION:
                    quality = (uint)StatusCodes.BadCommunicationError;
                    error = Resources.IDS_TOOMANYCONNECTION;
                    break;
                // Unknown codes also keep the base class values.
                default:
                    break;
            }

        }
    }
}
