using Opc.Ua;
using OPCUAUtilities;
using OPCUAViewModel;
using TempVariablesManager;
using Xunit;

namespace Config.Tests
{
    [Collection("Data sinks")]
    public class TempVariablesTests
    {
        [Fact]
        public void TempVariablesAreStoredAndReadBack()
        {
            TempVariables.GetTempVariables().Initialize();
            DataSinkInterface sink = OPCUAEntityReference.GetDataSinkInterface(TempVariables.dataSynkName);
            sink.UpdateVariable("Setpoint", new DataValue(new Variant(42.5)));

            TempVariables.GetTempVariables().Initialize();

            Assert.Equal(42.5, OPCUAEntityReference.GetDataSinkInterface(TempVariables.dataSynkName).GetVariable("Setpoint").Value);
        }
    }
}
