using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BACnet;
using DriverBaseInterfaces;
using DriverCodeBase;
using GESRTP2;
using OmronEthernetIP;
using SNMP;
using Xunit;

namespace IpDrivers.Tests
{
    public class PluginTests
    {
        [Theory]
        [InlineData("GESRTP2.dll", typeof(GESRTP2Driver))]
        [InlineData("OmronEthernetIP.dll", typeof(OmronEthernetIPDriver))]
        [InlineData("SNMP.dll", typeof(SNMPDriver))]
        [InlineData("BACnet.dll", typeof(BACnetDriver))]
        [InlineData("Missing.Driver.dll", null)]
        [InlineData(null, null)] // a driver entry without an assembly name is skipped
        public void TheServerLoadsEachDriverByItsDriverListNameAndNoMissingOne(string assemblyName, Type driverType)
        {
            string folder = Path.GetDirectoryName(typeof(PluginTests).Assembly.Location) + Path.DirectorySeparatorChar;

            List<ICommunicationDriver> drivers = Utilities.FindAndLoadDLL.LoadDLLs<ICommunicationDriver>(folder, assemblyName, true);

            Assert.Equal(driverType, drivers.SingleOrDefault()?.GetType());
            foreach (ICommunicationDriver driver in drivers)
            {
                driver.SetAssemblyName(folder + assemblyName);
                Assert.Equal(Path.GetFileNameWithoutExtension(assemblyName), driver.GetDriverName());
            }
        }

        [Theory]
        [InlineData(typeof(GESRTP2Driver))]
        [InlineData(typeof(OmronEthernetIPDriver))]
        public void LicensedDriversRefuseToStartWithoutTheirLicence(Type driverType)
        {
            var driver = (CommunicationDriver)Activator.CreateInstance(driverType);

            Assert.Throws<LicenseOptionMissingException>(() => driver.Init(InMemoryConnection()));
            Assert.Empty(driver.Channels);
        }

        private static string InMemoryConnection() => DevExpress.Xpo.DB.InMemoryDataStore.GetConnectionString(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml"));
    }
}
