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
        /// The scheduler document names its logger with a hidden resource name
        /// (Resources.GeneralLog through Resources2.ResourceKeyTable.BaBZr6cspf(1642)), which the
        /// stand-in leaves undecoded: the document stops there, before reading the sample's
        /// SchedulerServer/SchedulerServer.MSServer.
        /// </summary>
        [Fact]
        public void SchedulerDocumentStopsAtItsHiddenLogName()
        {
            TypeInitializationException stop = Assert.Throws<TypeInitializationException>(() => SchedulerEditorDocument.FromFile(sample.Folder, null, sample.Project, false, true));
            Assert.IsType<MissingManifestResourceException>(stop.InnerException);
        }
    }
}
