using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DriverCodeBase;
using SerialDriverCodeBase.Properties;
using Xunit;

namespace Drivers.Tests
{
    public class SettingsTests
    {
        private static TestSerialChannelSettings Serial(Session session, string name, string linuxName = "")
        {
            var settings = new TestSerialChannelSettings(session);
            settings.DefaultSettings();
            settings.Name = name;
            settings.CommPortName = name;
            settings.CommPortNameLinux = linuxName;
            return settings;
        }

        [Fact]
        public void SerialChannelSettingsAreSavedAndLoadedWithTheirStations()
        {
            string file = Path.Combine(Path.GetTempPath(), "serial-" + Guid.NewGuid().ToString("N") + ".xml");
            string connection = InMemoryDataStore.GetConnectionString(file);
            try
            {
                using (IDataLayer idl = XpoDefault.GetDataLayer(connection, AutoCreateOption.DatabaseAndSchema))
                using (var uow = new UnitOfWork(idl))
                {
                    TestSerialChannelSettings channel = Serial(uow, "COM3", "/dev/ttyS2");
                    channel.CommPortBaudRate = 19200;
                    channel.CommPortParity = 2;
                    channel.CommPortDtrEnable = true;
                    channel.DriverSettings = new TestDriverSettings(uow);
                    new StationSettings(uow) { Name = "PLC1", ChannelSettings = channel };
                    uow.CommitChanges();
                }

                using (IDataLayer idl = XpoDefault.GetDataLayer(connection, AutoCreateOption.DatabaseAndSchema))
                using (var uow = new UnitOfWork(idl))
                {
                    TestDriverSettings driver = new XPQuery<TestDriverSettings>(uow).Single();
                    var channel = Assert.IsType<TestSerialChannelSettings>(Assert.Single(driver.ChannelSettings));
                    Assert.Equal(("COM3", "/dev/ttyS2", 19200, 8, 2, 1, true, false, 5000),
                        (channel.CommPortName, channel.CommPortNameLinux, channel.CommPortBaudRate, channel.CommPortDataBits,
                         channel.CommPortParity, channel.CommPortStopBits, channel.CommPortDtrEnable, channel.CommPortRtsEnable, channel.CommPortReadTimeout));
                    Assert.Equal("PLC1", Assert.Single(channel.StationSettings).Name);
                }
            }
            finally
            {
                File.Delete(file);
            }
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
            TestSerialChannelSettings settings = Serial(new UnitOfWork(), "COM1");
            typeof(TestSerialChannelSettings).GetProperty(property).SetValue(settings, value);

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
            var driver = new TestDriverSettings(uow);
            Serial(uow, name1, linux1).DriverSettings = driver;
            TestSerialChannelSettings second = Serial(uow, name2, linux2);
            second.DriverSettings = driver;

            Assert.Equal(refused ? Resources.ErrorSerialPortAlreadyUsed : null, ((IDataErrorInfo)second)[property]);
        }
    }
}
