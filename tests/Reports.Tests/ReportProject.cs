using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using LanroTix.ComponentService;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using ReportManager.ComponentService;
using UFInterfaces.CoreHostComponents;
using UFProjectManager;
using UFProjectManager.ComponentService;
using UriResolver.ComponentService;
using Xunit;
using Platform.Tests;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Reports.Tests
{
    /// <summary>
    /// A copy of samples/SampleProject in a temp folder, its historian and event log moved to
    /// file stores there, opened as the programs open it: the project, server-configuration and
    /// report managers in one host.
    /// </summary>
    public sealed class ReportProject : IDisposable
    {
        private static readonly MemoryAppender log = new MemoryAppender();

        static ReportProject()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), log);
        }

        public ReportProject()
        {
            Folder = TestSupport.CopyOfSampleProject("ReportsTests");
            string server = Path.Combine(Folder, "UFUAServer", "Server.UFUAServer");
            File.WriteAllText(server, Regex.Replace(File.ReadAllText(server), "<(Historian|Event)DefaultConnection>[^<]*",
                m => "<" + m.Groups[1].Value + "DefaultConnection>XpoProvider=InMemoryDataStore;Data Source=" + Path.Combine(Folder, m.Groups[1].Value + ".xml")));
            Host = new ComponentHost();
            Host.InternalComponents.Add(new UriResolverComponent());
            Host.InternalComponents.Add(LanroTix);
            Host.Components.Add(Reports);
            Manager = new UFProjectManagerComponent();
            Host.Components.Add(Manager);
            Project = (UFProjectDocument)Manager.GetDocument(new Uri(Path.Combine(Folder, "SampleProject.UFProject")));
            log.Clear();
        }

        public string Folder { get; }

        public ComponentHost Host { get; }

        public LanroTixManagerComponent LanroTix { get; } = new LanroTixManagerComponent();

        public ReportManagerComponent Reports { get; } = new ReportManagerComponent();

        public UFProjectManagerComponent Manager { get; }

        public UFProjectDocument Project { get; }

        /// <summary>Adds rows to the store the server configuration names.</summary>
        public void Store(string connection, Action<UnitOfWork> add)
        {
            using (IDataLayer layer = XpoDefault.GetDataLayer(connection, AutoCreateOption.DatabaseAndSchema))
            using (UnitOfWork unitOfWork = new UnitOfWork(layer))
            {
                add(unitOfWork);
                unitOfWork.CommitChanges();
            }
        }

        /// <summary>The messages logged at that level since the project was opened.</summary>
        public static LoggingEvent[] Logged(Level level) => log.GetEvents().Where(e => e.Level == level).ToArray();

        public void Dispose()
        {
            ((IDisposable)LanroTix).Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
