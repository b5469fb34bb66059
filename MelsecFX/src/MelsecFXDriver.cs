/*
 * Implements a PLC communication driver on top of the CommunicationDriver base: it refuses to
 * start without a licence option, and it loads and saves a single settings record through an XPO
 * unit of work. It builds the channel, station and tag objects for this protocol, accepting only
 * its own settings types. It also turns protocol error codes into a quality value and a message.
 * The typed settings overloads run after the IDataLayer overloads, which handle the database work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using MelsecFX.Properties;
using MSZ;
using Opc.Ua;

namespace MelsecFX
{
    public class MelsecFXDriver : CommunicationDriver
    {
        public MelsecFXDriver()
        {
        }

        /// <summary>
        /// Initializes the driver.
        /// </summary>
        /// <param name="strSettingPath">The path to be used for all driver specific settings.</param>
        /// <param name="isProtected">If set to <c>true</c> no methods, which change anything in the driver, are allowed to be called.</param>
        /// <param name="protectionCode">The protection code to unprotect the driver, if it was created protected.</param>
        /// <returns></returns>
        public override bool Init(string strSettingPath, bool isProtected, Guid protectionCode)
        {
            // The licence check runs before base initialisation, so a missing option throws
            // instead of returning false.
            if (!MSZView.GetModules("OPCModuleDriverSPSMelsecFx", null))
                throw new LicenseOptionMissingException("Missing driver license option(s)");
            return base.Init(strSettingPath, isProtected, protectionCode);
        }

        /// <summary>
        /// Single throws InvalidOperationException when there are no records or more than one. In
        /// that case the error is logged, defaults are loaded and the method still returns true.
        /// Any other exception escapes after the finally block runs.
        /// </summary>
        public override bool LoadDriverSettings(IDataLayer idl)
        {
            var ret = false;
            var uow = new UnitOfWork(idl);
            do
            {
                try
                {
                    var drivertosave =
                        new XPQuery<MelsecFXDriverSettings>(uow).AsParallel().Select(tag => tag).Single();
                    ret = true;
                    // This overload runs base loading first and only then checks the type. An
                    // InvalidOperationException thrown in it would also fall into the
                    // default-settings path.
                    LoadDriverSettings(drivertosave);
                    break;
                }
                catch (InvalidOperationException e)
                {
                    OnSystemEvent(null, string.Format(Resources.ErrorLoadingDriverSettings, e.Message),
                        EventSeverity.Min);
                    LoadDefaultSettings();
                    ret = true;
                    break;
                }
                finally
                {
                    // Runs on both break paths and on escaping exceptions, so the unit of work is
                    // always released.
                    uow?.Dispose();
                }
            } while (false);

            return ret;
        }

        public override void LoadDriverSettings(DriverSettings settings)
        {
            base.LoadDriverSettings(settings);
            // The base has already processed the object by the time a wrong type is rejected.
            if (!(settings is MelsecFXDriverSettings))
                throw new ArgumentException($"{Resources.SettingsObjectInvalidType}");
        }

        public override void SaveDriverSettings(IDataLayer idl)
        {
            var uow = new UnitOfWork(idl);

            try
            {
                var drivertosave =
                    new XPQuery<MelsecFXDriverSettings>(uow).AsParallel().Select(tag => tag).ToList();
                // When no record exists, a new one is created in the same unit of work, so the
                // commit inserts it. When several exist, only the first is written.
                if (drivertosave.Count == 0)
                    drivertosave.Add(new MelsecFXDriverSettings(uow));
                SaveDriverSettings(drivertosave[0]);
                // Commits only after the typed overload has filled the record. If that overload
                // throws, nothing is committed.
                uow.CommitChanges();
            }
            finally
            {
                uow?.Dispose();
            }
        }

        public override void SaveDriverSettings(DriverSettings settings)
        {
            base.SaveDriverSettings(settings);
            if (!(settings is MelsecFXDriverSettings))
                throw new ArgumentException($"{Resources.SettingsObjectInvalidType}");
        }

        public override Channel CreateChannel(ChannelSettings settings)
        {
            // The pattern match both rejects foreign settings types and hands the typed instance
            // to the channel.
            if (!(settings is MelsecFXChannelSettings temp))
                throw new ArgumentException($"{Resources.SettingsObjectInvalidType}");
            return new MelsecFXChannel(this, temp);
        }

        public override Station CreateStation(StationSettings settings)
        {
            if (!(settings is MelsecFXStationSettings temp))
                throw new ArgumentException($"{Resources.SettingsObjectInvalidType}");
            return new MelsecFXStation(this, temp);
        }

        public override Tag CreateTag(TagDefinition tagtoAdd)
        {
            return new MelsecFXTag(tagtoAdd);
        }

        /// <summary>
        /// Byte and bit offsets are passed to the tag unchanged.
        /// </summary>
        public override Tag CreateTag(TagDefinition tagtoAdd, uint byteoffset, uint bitoffset)
        {
            return new MelsecFXTag(tagtoAdd, byteoffset, bitoffset);
        }

        public override TagSettings CreateTagSettings(Session session, Tag tag)
        {
            var temp = tag as MelsecFXTag;
            // The body throws on its first pass, so this only rejects a null tag or one that is
            // not a MelsecFXTag.
            while (temp == null)
            {
                throw new ArgumentException($"{Resources.TagObjectInvalidType}");
            }

            return new TagSettings(session, temp);
        }

        public override List<ChangeTag> LoadChangeSettings(IDataLayer idl)
        {
            // The list is built inside the using block, so the query has run before the unit of
            // work is disposed.
            using (var uow = new UnitOfWork(idl))
            {
                return new List<ChangeTag>(new XPQuery<MelsecFXChangeTag>(uow).ToList());
            }
        }

        public override void GetDriverErrorInfo(int errorcode, out uint quality, out string error)
        {
            while (true)
            {
                // Casting an int to the enum never fails. Undefined codes simply match no case and
                // fall through to the base.
                switch ((MelsecFXErrorCodes) errorcode)
                {
                    // All six protocol cases report the same quality value and differ only in the
                    // message.
                    case MelsecFXErrorCodes.ErrorCodeStx:
                        quality = 0x80050000;
                        error = Resources.ErrorStx;
                        return;
                    case MelsecFXErrorCodes.ErrorCodeEtx:
                        quality = 0x80050000;
                        error = Resources.ErrorEtx;
                        return;
                    case MelsecFXErrorCodes.ErrorCodeFcs:
                        quality = 0x80050000;
                        error = Resources.ErrorFcs;
                        return;
                    case MelsecFXErrorCodes.ErrorCodeIncompleteFrame:
                        quality = 0x80050000;
                        error = Resources.ErrorIncompleteFrame;
                        return;
                    case MelsecFXErrorCodes.ErrorCodeNakReplyToOutputCommand:
                        quality = 0x80050000;
                        error = Resources.ErrorNakReplyToOutputCommand;
                        return;
                    case MelsecFXErrorCodes.ErrorCodeNakReplyToInputRequest:
                        quality = 0x80050000;
                        // Only this message is a format string; its placeholder is filled with the
                        // base library's input link-type text.
                        error = string.Format(Resources.ErrorNakReplyToInputRequest, DriverCodeBase.Properties.Resources.LinkType_Input);
                        return;
                }

                // Codes not handled above get their quality and text from the base. The outer loop
                // therefore runs once on every path.
                base.GetDriverErrorInfo(errorcode, out quality, out error);
                break;
            }
        }
    }
}
