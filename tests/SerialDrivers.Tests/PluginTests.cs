using System;
using System.IO;
using DriverBaseInterfaces;
using MelsecFX;
using MpiPcAdapter;
using Xunit;

namespace SerialDrivers.Tests
{
    public class PluginTests
    {
        [Theory]
        [InlineData("MelsecFX.dll", typeof(MelsecFXDriver))]
        [InlineData("MpiPcAdapter.dll", typeof(MpiPcAdapterDriver))]
        public void ServerLoadsTheDriverWhoseInitStaysBehindItsLicence(string assemblyName, Type driverType)
        {
            // The server's loading step (JalvoVo UAServer.ServerProperties): the driver list names the assembly.
            string folder = Path.GetDirectoryName(typeof(PluginTests).Assembly.Location) + Path.DirectorySeparatorChar;

            ICommunicationDriver driver = Assert.Single(Utilities.FindAndLoadDLL.LoadDLLs<ICommunicationDriver>(folder, assemblyName, true));

            Assert.IsType(driverType, driver);
            // Refused before any settings are read: no module is licensed here.
            Assert.Throws<LicenseOptionMissingException>(() => driver.Init(string.Empty));
        }
    }
}
