using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OPCUAViewModel;
using Utilities;
using WebNExTHMI.PlatformComponents;
using Xunit;
using Platform.Tests;

namespace Web.Tests
{
    /// <summary>
    /// A screen a client opened (what CoreHub.LoadScreen creates once the connection holds a web
    /// session): its bound tags' values and their changes pushed in UpdateValues, writes, write
    /// errors and a missing screen. Binding 1 is Temperature (formula x), 2 is Line1/Pump.
    /// </summary>
    [Collection("Hmi")]
    public class ScreenTests : IDisposable
    {
        readonly HmiFixture hmi;
        readonly RecordingClient client = new RecordingClient();
        readonly WebNExTHMI.Session.Session session = new WebNExTHMI.Session.Session("connection");

        public ScreenTests(HmiFixture hmi)
        {
            this.hmi = hmi;
        }

        public void Dispose()
        {
            session.Dispose();
        }

        /// <summary>A screen opened as CoreHub.LoadScreen opens it, the connection id as its session path.</summary>
        ScreenData Open(string name, string parameterPath = null, RecordingClient to = null)
        {
            var screen = PlatformComponents.MakeAbsolute(name);
            string path = Path.Combine(screen.Item2.rootBase, screen.Item1.TrimStart('/', '\\'));
            var data = new ScreenData("screen1", to ?? client, path, screen.Item2, session, parameterPath, null, session.ConnectionId);
            session.Screens["screen1"] = data;
            return data;
        }

        static bool Is(PushedData data, double value) => data.isGood && data.value != null && Convert.ToDouble(data.value) == value;

        [Fact]
        public void OpenedScreenPushesItsTagValuesAndTheirChanges()
        {
            hmi.Server[SampleServer.Temperature] = 21.5;
            ScreenData screen = Open("Main");

            Assert.True(TestSupport.WaitFor(() => client.Values(1).Any(v => Is(v, 21.5)), 30000), string.Join(", ", client.Messages.Select(m => m.Method)));
            Assert.Equal("Temperature (SampleServer) (x)", screen.GetReferenceNameList()[1]);
            Assert.Equal("screen1", client.Messages.First(m => m.Method == "UpdateValues").Args[0]);

            hmi.Server[SampleServer.Temperature] = 30.25;
            Assert.True(TestSupport.WaitFor(() => client.Values(1).Any(v => Is(v, 30.25)), 30000));
        }

        [Fact]
        public void ValueSetOnTheScreenIsWrittenToTheServer()
        {
            ScreenData screen = Open("Main");
            Assert.True(TestSupport.WaitFor(() => client.Values(1).Any(v => v.isGood), 30000));

            screen.SetValue(1, "42.5");

            Assert.True(TestSupport.WaitFor(() => (double)hmi.Server[SampleServer.Temperature] == 42.5, 30000));
        }

        /// <summary>Text that is no number, for the double tag Temperature.</summary>
        [Fact]
        public void RefusedWriteComesBackAsValueWriteError()
        {
            ScreenData screen = Open("Main");
            Assert.True(TestSupport.WaitFor(() => client.Values(1).Any(v => v.isGood), 30000));

            screen.SetValue(1, "not a number");

            Assert.True(TestSupport.WaitFor(() => client.Messages.Any(m => m.Method == "ValueWriteError"), 30000));
            var error = client.Messages.First(m => m.Method == "ValueWriteError");
            Assert.Equal("screen1", error.Args[0]);
            Assert.Equal("Temperature (SampleServer)", error.Args[1]);
            Assert.Equal("not a number", error.Args[2]?.ToString());
        }

        /// <summary>
        /// A screen opened with the parameter path Session takes the parameter file its session's
        /// screen was last opened with: here one that binds Pump's binding (2) to Temperature.
        /// </summary>
        [Fact]
        public void ScreenOpenedWithSessionTakesTheSessionsParameterFile()
        {
            File.WriteAllText(Path.Combine(hmi.Sample.Folder, "Screens", "PumpIsTemperature.xml"),
                "<Parameters><Dictionary f0000000-0000-0000-0000-000000000002=\"f0000000-0000-0000-0000-000000000001\" /></Parameters>");
            Open("Main", "Screens/PumpIsTemperature.xml").Dispose();
            hmi.Server[SampleServer.Temperature] = 33.5;
            var second = new RecordingClient();

            Open("Main", "Session", second);

            Assert.True(TestSupport.WaitFor(() => second.Values(2).Any(v => Is(v, 33.5)), 30000), string.Join(", ", second.Messages.Select(m => m.Method)));
        }

        /// <summary>
        /// A screen binding only Pump (2), its formula the tag Temperature, which the screen does
        /// not bind: the formula takes Temperature's value.
        /// </summary>
        [Fact]
        public void FormulaTakesTheValueOfTheTagItNames()
        {
            string screens = Path.Combine(hmi.Sample.Folder, "Screens");
            File.Copy(Path.Combine(screens, "Main.xaml"), Path.Combine(screens, "Formula.xaml"), true);
            File.Copy(Path.Combine(screens, "Main.xaml.set"), Path.Combine(screens, "Formula.xaml.set"), true);
            XDocument bindings = XDocument.Load(Path.Combine(screens, "Main.xml"));
            XNamespace ns = "http://zalsabex.com";
            bindings.Root.Elements(ns + "SVGHelper").First(h => (string)h.Element(ns + "SVGReferenceId") == "1").Remove();
            bindings.Root.Element(ns + "SVGHelper").Element(ns + "Expression").Value = "Temperature";
            bindings.Save(Path.Combine(screens, "Formula.xml"));
            hmi.Server[SampleServer.Temperature] = 55.0;

            Open("Formula");

            Assert.True(TestSupport.WaitFor(() => client.Values(2).Any(v => Is(v, 55)), 30000), string.Join(", ", client.Messages.Select(m => m.Method)));
        }

        [Fact]
        public void UnboundIdIsRefused()
        {
            ScreenData screen = Open("Main");

            Assert.Throws<ArgumentException>(() => screen.SetValue(99, "1"));
        }

        [Fact]
        public void MissingScreenIsReportedAsScreenNotFound()
        {
            ScreenData screen = Open("Nowhere");

            var message = client.Messages.Single(m => m.Method == "ScreenNotFound");
            Assert.Equal(new object[] { "screen1", "Nowhere.xaml" }, message.Args);
            Assert.Empty(screen.GetReferenceNameList());
        }

        /// <summary>Map pins take their position from their tags, pushed in mapvalues.</summary>
        [Fact]
        public void MapPinsFollowTheirTags()
        {
            hmi.Server[SampleServer.Temperature] = 45.0;
            hmi.Server[SampleServer.Pump] = true;
            var tile = new TileInfo
            {
                Url = "Screens/Main.xaml",
                LatTag = XmlHelper.ToXml(Reference(SampleServer.Temperature)),
                LonTag = XmlHelper.ToXml(Reference(SampleServer.Pump)),
            };
            using var map = new MapData("map1", new System.Collections.Generic.List<TileInfo> { tile }, client, PlatformComponents.GetProjectTitle());

            System.Collections.Generic.IEnumerable<PushedMapData> pushed() => client.Messages.Where(m => m.Method == "mapvalues").SelectMany(m => (System.Collections.Generic.List<PushedMapData>)m.Args[1]);
            Assert.True(TestSupport.WaitFor(() => pushed().Any(p => p.islat && p.value == 45.0 && p.screenUri == "Screens/Main.xaml")
                && pushed().Any(p => !p.islat && p.value == 1.0), 30000));
            Assert.Equal("map1", client.Messages.First(m => m.Method == "mapvalues").Args[0]);
        }

        OPCUAEntityReference Reference(Guid tag)
        {
            return new OPCUAEntityReference(null, "SampleServer", hmi.Server.Url, null, new Opc.Ua.NodeId(tag, hmi.Server.NamespaceIndex), tag.ToString(), null, null, true);
        }
    }
}
