/*
 * Holds one serial channel's port configuration as a DevExpress XPO object layered on the shared
 * channel settings. Property setters go through SetPropertyValue. DefaultSettings writes starting
 * values straight into the fields, and CopyProperties takes every port value from another instance
 * after the base copy. PerformValidation checks one named property per call: the base rules first,
 * then value ranges, then, when the channel belongs to a DriverSettings, port-name uniqueness
 * among sibling channels. It returns null for an accepted value or a resource message describing
 * the error.
 */
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DriverCodeBase;
using SerialDriverCodeBase.Properties;

namespace SerialDriverCodeBase
{
    public class SerialChannelSettings : ChannelSettings
    {
        private string commPortName;
        private string commPortNameLinux;
        private int commPortBaudRate;
        private int commPortDataBits;
        private int commPortParity;
        private int commPortStopBits;
        private int commPortHandshake;
        private bool commPortRtsEnable;
        private bool commPortDtrEnable;
        private int commPortReadTimeout;
        private int commPortWriteTimeout;

        protected SerialChannelSettings(Session session)
            : base(session) 
        {
            // Asks XPO to bring the session's data store schema up to date for this type before
            // the object is used through the session.
            session.UpdateSchema(typeof(SerialChannelSettings));
        }

        protected SerialChannelSettings() 
        {
        
        }

        public void CopyProperties(SerialChannelSettings ch)
        {
            // The base fields are copied first, then the port-specific values, so one call copies
            // the whole channel.
            base.CopyProperties(ch);

            // Assigns through the properties, so each value passes through SetPropertyValue,
            // unlike DefaultSettings which writes the fields directly.
            CommPortName = ch.CommPortName;
            CommPortNameLinux = ch.CommPortNameLinux;
            CommPortBaudRate = ch.CommPortBaudRate;
            CommPortDataBits = ch.CommPortDataBits;
            CommPortParity = ch.CommPortParity;
            CommPortStopBits = ch.CommPortStopBits;
            CommPortHandshake = ch.CommPortHandshake;
            CommPortRtsEnable = ch.CommPortRtsEnable;
            CommPortDtrEnable = ch.CommPortDtrEnable;
            CommPortReadTimeout = ch.CommPortReadTimeout;
            CommPortWriteTimeout = ch.CommPortWriteTimeout;
        }

        public void DefaultSettings()
        {
            base.DefaultSettings();

            // These defaults pass every range check in PerformValidation, but the empty
            // CommPortName fails the blank-name check until a port is assigned.
            commPortName = string.Empty;
            commPortNameLinux = string.Empty;
            commPortBaudRate = 9600;
            commPortDataBits = 8;
            commPortParity = 0;
            commPortStopBits = 1;
            commPortHandshake = 0;
            commPortRtsEnable = false;
            commPortDtrEnable = false;
            commPortReadTimeout = 5000;
            commPortWriteTimeout = 5000;
        }

        public string CommPortName
        {
            get { return commPortName; }
            set { SetPropertyValue(nameof(CommPortName), ref commPortName, value); }
        }

        public string CommPortNameLinux
        {
            get { return commPortNameLinux; }
            set { SetPropertyValue(nameof(CommPortNameLinux), ref commPortNameLinux, value); }
        }

        public int CommPortBaudRate
        {
            get { return commPortBaudRate; }
            set { SetPropertyValue(nameof(CommPortBaudRate), ref commPortBaudRate, value); }
        }

        public int CommPortDataBits
        {
            get { return commPortDataBits; }
            set { SetPropertyValue(nameof(CommPortDataBits), ref commPortDataBits, value); }
        }

        public int CommPortParity
        {
            get { return commPortParity; }
            set { SetPropertyValue(nameof(CommPortParity), ref commPortParity, value); }
        }

        public int CommPortStopBits
        {
            get { return commPortStopBits; }
            set { SetPropertyValue(nameof(CommPortStopBits), ref commPortStopBits, value); }
        }

        public int CommPortHandshake
        {
            get { return commPortHandshake; }
            set { SetPropertyValue(nameof(CommPortHandshake), ref commPortHandshake, value); }
        }

        public bool CommPortRtsEnable
        {
            get { return commPortRtsEnable; }
            set { SetPropertyValue(nameof(CommPortRtsEnable), ref commPortRtsEnable, value); }
        }

        public bool CommPortDtrEnable
        {
            get { return commPortDtrEnable; }
            set { SetPropertyValue(nameof(CommPortDtrEnable), ref commPortDtrEnable, value); }
        }

        public int CommPortReadTimeout
        {
            get { return commPortReadTimeout; }
            set { SetPropertyValue(nameof(CommPortReadTimeout), ref commPortReadTimeout, value); }
        }

        public int CommPortWriteTimeout
        {
            get { return commPortWriteTimeout; }
            set { SetPropertyValue(nameof(CommPortWriteTimeout), ref commPortWriteTimeout, value); }
        }

        protected override string PerformValidation(string propertyName)
        {
            string result;
            // A message from the base rules is returned at once, so the serial checks below run
            // only for values the base class accepts.
            if ((result = base.PerformValidation(propertyName)) != null)
                return result;

            switch (propertyName)
            {
                case "CommPortName":
                    if (string.IsNullOrWhiteSpace(CommPortName))
                        return Resources.ErrorPortNameInvalid;
                    break;
                case "CommPortDataBits":
                    // Only 7 or 8 pass; for example 5 or 9 return ErrorDataBits.
                    if (CommPortDataBits != 7 && CommPortDataBits != 8)
                        return Resources.ErrorDataBits;
                    break;
                case "CommPortStopBits":
                    // Accepts 1, 2 or 3; 0 and 4 both fail.
                    if (CommPortStopBits <= 0 || CommPortStopBits > 3)
                        return Resources.ErrorStopBits;
                    break;
                case "CommPortHandshake":
                    // Accepts 0 through 3 inclusive.
                    if (CommPortHandshake < 0 || CommPortHandshake > 3)
                        return Resources.ErrorHandshake;
                    break;
                case "CommPortParity":
                    // Accepts 0 through 4 inclusive, one more value than the handshake range.
                    if (CommPortParity < 0 || CommPortParity > 4)
                        return Resources.ErrorParity;
                    break;
                case "CommPortReadTimeout":
                    // -1 is the lowest accepted value, so -1, 0 and 5000 pass while -2 fails;
                    // there is no upper limit.
                    if (CommPortReadTimeout < -1)
                        return Resources.ErrorReadTimeout;
                    break;
                case "CommPortWriteTimeout":
                    if (CommPortWriteTimeout < -1)
                        return Resources.ErrorWriteTimeout;
                    break;
            }

            // A channel not yet attached to a DriverSettings has no siblings to compare with, so
            // only the checks above apply.
            if (DriverSettings == null)
                return null;

            switch (propertyName)
            {
                case "CommPortName":
                    {
                            // Reached only for non-blank names, because blank ones returned
                            // earlier. The comparison uses string equality, so it is
                            // case-sensitive: "COM1" and "com1" do not count as duplicates. The
                            // current instance is excluded by reference.
                            if (DriverSettings.ChannelSettings.Where(e => e != this && ((SerialChannelSettings)e).CommPortName == CommPortName).ToList().Count > 0)
                            {
                                return Resources.ErrorSerialPortAlreadyUsed;
                            }
                    }
                    break;

                case "CommPortNameLinux":
                    {
                        // The Linux name is optional: an empty or null value skips the duplicate
                        // check, though a whitespace-only name is still compared.
                        if (!string.IsNullOrEmpty(CommPortNameLinux)
                            && DriverSettings.ChannelSettings.Where(e => e != this && ((SerialChannelSettings)e).CommPortNameLinux == CommPortNameLinux).ToList().Count > 0)
                        {
                            return Resources.ErrorSerialPortAlreadyUsed;
                        }
                    }
                    break;
            }

            // Properties without a rule of their own, such as the baud rate or the RTS and DTR
            // flags, always end up here as valid.
            return null;
        }
    }
}
