using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase.Enumerators;
using Opc.Ua;

namespace DriverCodeBase
{
    /// <summary>
    /// A device on a channel. It holds the tags the server gave it and the jobs made from them
    /// (one per tag, in SortTags order); the channel runs the jobs and hands the outcome to
    /// ProcessJobValues, which reports changed values to the server.
    /// </summary>
    public abstract class Station
    {
        private readonly object lockTags = new object();
        private readonly List<Tag> tags = new List<Tag>();
        private List<CommJob> jobs = new List<CommJob>();

        protected Station(CommunicationDriver driver, StationSettings settings)
        {
            CommDriver = driver;
            Settings = settings;
            Name = settings != null ? settings.Name : string.Empty;
        }

        public CommunicationDriver CommDriver { get; private set; }

        public StationSettings Settings { get; private set; }

        public string Name { get; set; }

        public Channel Channel { get; internal set; }

        public List<Tag> Tags
        {
            get { lock (lockTags) return new List<Tag>(tags); }
        }

        /// <summary>The polling jobs, rebuilt whenever tags are added.</summary>
        public List<CommJob> Jobs
        {
            get { lock (lockTags) return new List<CommJob>(jobs); }
        }

        public virtual CommJob CreateJob(CommJobSettings jobSettings)
        {
            throw new NotSupportedException();
        }

        /// <summary>The job of a tag; the base job serves the one tag.</summary>
        public virtual CommJob CreateJob(Tag tag)
        {
            return new CommJob(this, tag);
        }

        public virtual Tag CreateTag(TagDefinition tagDefinition)
        {
            return CommDriver.CreateTag(tagDefinition);
        }

        public virtual CommJobSettings CreateJobSettings(Session session, CommJob job)
        {
            return new CommJobSettings(session, job);
        }

        /// <summary>Order in which the tags' jobs run; the base keeps the given order.</summary>
        public virtual List<Tag> SortTags(IList<Tag> tags)
        {
            return new List<Tag>(tags);
        }

        /// <summary>
        /// Reports the outcome of a job: on success the changed tags' values, on an error the
        /// quality GetDriverErrorInfo gives for the code, for each tag of the job whose quality
        /// it changes.
        /// </summary>
        public virtual void ProcessJobValues(ExecutedJobArgs args)
        {
            if (args.ErrorCode == DriverErrorCodes.NoError)
            {
                foreach (Tag tag in args.ChangedTags)
                    CommDriver.RaiseTagChanged(tag);
                return;
            }

            uint quality;
            string error;
            CommDriver.GetDriverErrorInfo((int)args.ErrorCode, out quality, out error);
            DateTime now = DateTime.UtcNow;
            foreach (Tag tag in args.Job.TagsList)
            {
                if (tag.Value != null && tag.Value.StatusCode == quality)
                    continue;
                tag.Value = new DataValue(Variant.Null, quality, now, now);
                CommDriver.RaiseTagChanged(tag);
            }
        }

        /// <summary>
        /// Puts data received for a job into its tags; the changed tags are added to arguments.
        /// </summary>
        public virtual bool ParseReceivedToArguments(byte[] data, CommJob job, ref List<object> arguments)
        {
            List<Tag> changed = new List<Tag>();
            job.SetJobData(data, ref changed);
            arguments.AddRange(changed);
            return true;
        }

        internal void AddTags(IEnumerable<Tag> added)
        {
            lock (lockTags)
            {
                foreach (Tag tag in added)
                {
                    tag.Station = this;
                    tags.Add(tag);
                }
                jobs = SortTags(tags).Select(CreateJob).ToList();
            }
        }
    }
}
