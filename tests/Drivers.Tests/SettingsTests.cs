using System.ComponentModel;
using DevExpress.Xpo;
using MelsecFX;
using SerialDriverCodeBase.Properties;
using Xunit;

namespace Drivers.Tests
{
    /// <summary>SerialDriverCodeBase's checks of serial port settings, on the MELSEC FX driver's settings.</summary>
    public class SettingsTests
    {
        private static MelsecFXChannelSettings Serial(Session session, string name, string linuxName = "")
        {
            var settings = new MelsecFXChannelSettings(session);
            settings.DefaultSettings();
            settings.Name = name;
            settings.CommPortName = name;
            settings.CommPortNameLinux = linuxName;
            return settings;
        }

        [Theory]
        [InlineData("CommPortName", " ", "ErrorPortNameInvalid")]
        [InlineData("CommPortDataBits", 6, "ErrorDataBits")]
        [InlineData("CommPortStopBits", 0, "ErrorStopBits")]
        [InlineData("CommPortStopBits", 4, "ErrorStopBits")]
        [InlineData("CommPortHandshake", 4, "ErrorHandshake")]
        [InlineData("CommPortParity", 5, "ErrorParity")]
        [InlineData("CommPortReadTimeout", -2, "ErrorReadTimeout")]
        [InlineData("CommPortWriteTimeout", -2, "ErrorWriteTimeout")]
        [InlineData("CommPortDataBits", 7, null)]
        [InlineData("CommPortStopBits", 3, null)]
        [InlineData("CommPortParity", 4, null)]
        [InlineData("CommPortReadTimeout", -1, null)]
        public void SerialValidationRefusesValuesOutOfRange(string property, object value, string error)
        {
            MelsecFXChannelSettings settings = Serial(new UnitOfWork(), "COM1");
            typeof(MelsecFXChannelSettings).GetProperty(property).SetValue(settings, value);

            string expected = error == null ? null : (string)typeof(Resources).GetProperty(error).GetValue(null);
            Assert.Equal(expected, ((IDataErrorInfo)settings)[property]);
        }

        [Theory]
        [InlineData("COM1", "", "COM1", "", "CommPortName", true)]
        [InlineData("COM1", "", "COM2", "", "CommPortName", false)]
        [InlineData("COM1", "", "COM2", "", "CommPortNameLinux", false)]
        [InlineData("COM1", "/dev/ttyS0", "COM2", "/dev/ttyS0", "CommPortNameLinux", true)]
        public void PortUsedByAnotherChannelOfTheDriverIsRefused(string name1, string linux1, string name2, string linux2, string property, bool refused)
        {
            var uow = new UnitOfWork();
            var driver = new MelsecFXDriverSettings(uow);
            Serial(uow, name1, linux1).DriverSettings = driver;
            MelsecFXChannelSettings second = Serial(uow, name2, linux2);
            second.DriverSettings = driver;

            Assert.Equal(refused ? Resources.ErrorSerialPortAlreadyUsed : null, ((IDataErrorInfo)second)[property]);
        }
    }
}
