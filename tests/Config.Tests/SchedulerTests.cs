using System;
using System.Resources;
using MSSchedulerSettings.Document;
using Xunit;

namespace Config.Tests
{
    public class SchedulerTests : IDisposable
    {
        readonly SampleProject sample = new SampleProject();

        public void Dispose()
        {
            sample.Dispose();
        }

        /// <summary>
        /// The scheduler document names its logger, in a static field, with a hidden resource name
        /// (Resources.GeneralLog through Resources2.ResourceKeyTable.BaBZr6cspf(1642)), which the
        /// stand-in leaves undecoded. Under Mono (the net48 programs) the type's initializer runs
        /// before FromFile does, so the document stops there, before reading the sample's
        /// SchedulerServer/SchedulerServer.MSServer. On .NET (the web HMI) the initializer waits for
        /// the first read of a static field, which FromFile makes only on a failure: there the
        /// document is read (Web.Tests).
        /// </summary>
        [Fact]
        public void SchedulerDocumentStopsAtItsHiddenLogName()
        {
            TypeInitializationException stop = Assert.Throws<TypeInitializationException>(() => SchedulerEditorDocument.FromFile(sample.Folder, null, sample.Project, false, true));
            Assert.IsType<MissingManifestResourceException>(stop.InnerException);
        }
    }
}
