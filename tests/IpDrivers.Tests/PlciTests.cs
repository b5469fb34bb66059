using System;
using System.Reflection;
using RenbeTo.PlciDotNet;
using RenbeTo.PlciDotNet.Exception;
using Xunit;

namespace IpDrivers.Tests
{
    // The wrapper's native PlciBridge.dll is served by no package: a connection ends at the
    // bridge's first call. The error dispatch the bridge's last error goes through is the
    // wrapper's own code and runs here.
    public class PlciTests
    {
        [Fact]
        public void ServicesComeOnlyFromAConnectionWhichNeedsTheNativeBridge()
        {
            var plci = new Plci();

            Assert.Null(plci.GetService<IDataAccessService>());
            Assert.Throws<DllNotFoundException>(() => plci.Connect("127.0.0.1"));
            Assert.Null(plci.GetService<IPlcControlService>());
        }

        [Theory]
        [InlineData(1, typeof(PlciException))]
        [InlineData(2, typeof(RecoverablePlciException))]
        [InlineData(3, typeof(FatalPlciException))]
        [InlineData(4, typeof(BadAllocPlciException))]
        [InlineData(7, typeof(RecoverableFileException))]
        [InlineData(0, null)]
        public void BridgeErrorsAreThrownAsTheExceptionOfTheirClass(int classType, Type expected)
        {
            Assembly wrapper = typeof(Plci).Assembly;
            Type dataType = wrapper.GetType("RenbeTo.PlciDotNet.Exception.PlciExceptionData");
            object data = Activator.CreateInstance(dataType);
            dataType.GetField("ExceptionClassType").SetValue(data, classType);
            dataType.GetField("Code").SetValue(data, 42);
            dataType.GetField("AddCode").SetValue(data, 5);
            MethodInfo dispatch = typeof(PlciException).GetMethod("ThrowSpecializedError", BindingFlags.Static | BindingFlags.NonPublic);

            Exception thrown = Record.Exception(() => dispatch.Invoke(null, new[] { data }));

            if (expected == null)
            {
                Assert.Null(thrown);
                return;
            }
            Exception inner = ((TargetInvocationException)thrown).InnerException;
            Assert.IsType(expected, inner);
            var error = (PlciException)inner;
            Assert.Equal((42, 5, "This error code \"42\" is not implemented."), (error.Code, error.AdditionalCode, error.Message));
        }
    }
}
