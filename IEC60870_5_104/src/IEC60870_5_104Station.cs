using System.Collections.Generic;
using System.Linq;
using DriverCodeBase;
using IEC60870_5_104.Configuration;
using IecHelperClasses;

namespace IEC60870_5_104
{
    /// <summary>
    /// A station of the outstation, addressed by the common address of its ASDUs. Its jobs are
    /// grouped by information object (CiecGroupSetGet) so that a received object finds its jobs.
    /// </summary>
    public class IEC60870_5_104Station : Station
    {
        private List<CommJob> groupedJobs;
        private CiecGroupSetGet groups;

        public IEC60870_5_104Station(CommunicationDriver driver, IEC60870_5_104StationSettings settings) : base(driver, settings)
        {
            CommonAddress = settings.CommonAddress;
        }

        public ushort CommonAddress { get; set; }

        /// <summary>The groups of the current jobs, made again when the jobs change.</summary>
        internal CiecGroupSetGet Groups
        {
            get
            {
                List<CommJob> jobs = Jobs;
                if (groups == null || !jobs.SequenceEqual(groupedJobs))
                {
                    groupedJobs = jobs;
                    groups = new CiecGroupSetGet(jobs);
                }
                return groups;
            }
        }

        public override CommJob CreateJob(Tag tag)
        {
            var settings = new IEC60870_5_104DynTagSettings();
            settings.TryParse(DynTagSettings.SettingsOf(tag.TagNode));
            return new IEC60870_5_104CommJob(this, tag, settings);
        }

        public override bool ParseReceivedToArguments(byte[] data, CommJob job, ref List<object> arguments)
        {
            var iecJob = (IEC60870_5_104CommJob)job;
            return IEC60870_5_104Protocol.ParseData(data, ref iecJob, ref arguments);
        }
    }
}
