using System;
using System.Collections.Generic;
using DriverCodeBase;
using Opc.Ua;

namespace IEC61850
{
    /// <summary>
    /// The server of an IED on a channel, with its addresses in the association. The selectors
    /// and AP title are kept as text; the builders store the bytes they parsed from them (the
    /// Set...Array calls), against which the replies are checked.
    /// </summary>
    public class IEC61850Station : Station
    {
        private static readonly IEC61850Protocol Protocol = new IEC61850Protocol();

        public IEC61850Station(CommunicationDriver driver, IEC61850StationSettings settings) : base(driver, settings)
        {
            ApplicationID = settings.ApplicationID;
            AEQualifier = settings.AEQualifier;
            TransportSelector = settings.TransportSelector;
            SessionSelector = settings.SessionSelector;
            PresentationSelector = settings.PresentationSelector;
            AuthenticationEnabled = settings.AuthenticationEnabled;
            AuthenticationPassword = settings.AuthenticationPassword ?? string.Empty;
        }

        public string ApplicationID { get; set; }

        public uint AEQualifier { get; set; }

        public string TransportSelector { get; set; }

        public string SessionSelector { get; set; }

        public string PresentationSelector { get; set; }

        public bool AuthenticationEnabled { get; set; }

        public string AuthenticationPassword { get; set; }

        public byte[] ApplicationIDArray { get; private set; }

        public byte[] TransportSelectorArray { get; private set; }

        public byte[] SessionSelectorArray { get; private set; }

        public byte[] PresentationSelectorArray { get; private set; }

        public void SetApplicationIDArray(byte[] value)
        {
            ApplicationIDArray = value;
        }

        public void SetTransportSelectorArray(byte[] value)
        {
            TransportSelectorArray = value;
        }

        public void SetSessionSelectorArray(byte[] value)
        {
            SessionSelectorArray = value;
        }

        public void SetPresentationSelectorArray(byte[] value)
        {
            PresentationSelectorArray = value;
        }

        /// <summary>The OPC UA built-in type of a .NET type.</summary>
        public BuiltInType GetBuiltInType(Type type)
        {
            return TypeInfo.GetBuiltInType(type);
        }

        public override CommJob CreateJob(Tag tag)
        {
            var settings = new IEC61850DynTagSettings();
            settings.TryParse(DynTagSettings.SettingsOf(tag.TagNode));
            return new IEC61850CommJob(this, tag, settings);
        }

        /// <summary>Decodes the MMS data of a read reply into the job's tags (IEC61850Protocol.ParseData).</summary>
        public override bool ParseReceivedToArguments(byte[] data, CommJob job, ref List<object> arguments)
        {
            var iecJob = (IEC61850CommJob)job;
            return Protocol.ParseData(data, ref iecJob, ref arguments);
        }
    }
}
