using System;
using System.IO;
using System.Linq;
using ScreenSettings;
using SVGHelper;
using Xunit;

namespace Config.Tests
{
    public class ScreenTests : IDisposable
    {
        readonly SampleProject sample = new SampleProject();

        public void Dispose()
        {
            sample.Dispose();
        }

        string MainScreen => Path.Combine(sample.Folder, "Screens", "Main.xaml");

        [Fact]
        public void ScreenSettingsAndTagBindingsLoad()
        {
            using (ScreenDocument screen = ScreenDocument.FromFile(MainScreen, sample.Project))
            {
                Assert.Equal(new object[] { 800.0, 600.0, true, 500, 500, 5u }, new object[] { screen.Width, screen.Height, screen.RequireUserLogin, screen.PublishingInterval, screen.FastSamplingInterval, screen.DelayUnloadSecs });
                Assert.Equal(new[] { "Pump", "Temperature" }, screen.DynamicElements().OrderBy(e => e));
                Assert.Equal("ns=2;g=f0000000-0000-0000-0000-000000000001", screen.GetDynamicMapForElement("Temperature").Single().NodeId.ToString());
                Assert.Empty(screen.GetDynamicMapForElement("Missing"));
                Assert.Equal(new[] { "Pump" }, screen.GetEnableManipulationList());
                Assert.Equal(new[] { "Pump" }, screen.GetContextMenuList());
            }
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void SavedScreenReadsBackInEachForm(bool encrypt, bool binary)
        {
            using (ScreenDocument screen = ScreenDocument.FromFile(MainScreen, sample.Project))
                screen.SaveToFile(encrypt, binary);
            using (ScreenDocument screen = ScreenDocument.FromFile(MainScreen, sample.Project))
            {
                Assert.Equal(800.0, screen.Width);
                Assert.Equal(new[] { "Pump", "Temperature" }, screen.DynamicElements().OrderBy(e => e));
                Assert.Contains("x:Name=\"Pump\"", screen.GetCurrentXamlSourceText());
            }
        }

        [Fact]
        public void SvgBindingsOfTheScreenLoad()
        {
            using (ScreenDocument screen = ScreenDocument.FromFile(MainScreen, sample.Project))
            {
                SVGHelperList bindings = DocSVGHelper.ImportSVGTagUsed(screen);
                Assert.Equal(new[] { 1, 2 }, bindings.Select(b => b.SVGReferenceId));
                Assert.Equal("Temperature (SampleServer)", bindings[0].Tag.HumanReadable);
                Assert.Equal("x", bindings[1].Expression);
            }
            Assert.Empty(DocSVGHelper.ImportSVGTagUsed(null));
        }

        [Fact]
        public void ScreenWithoutItsXamlIsNotOpened()
        {
            File.Copy(MainScreen + ".set", Path.Combine(sample.Folder, "Screens", "Other.xaml.set"));
            Assert.Null(ScreenDocument.FromFile(Path.Combine(sample.Folder, "Screens", "Other.xaml"), sample.Project));
        }
    }
}
