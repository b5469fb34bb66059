using System;
using System.Collections.Generic;
using DriverCodeBase.Enumerators;

namespace DriverCodeBase
{
    /// <summary>
    /// The outcome of one communication job, handed to Station.ProcessJobValues: the job, its
    /// error code and the tags whose value changed.
    /// </summary>
    public class ExecutedJobArgs : EventArgs
    {
        public ExecutedJobArgs()
        {
            ChangedTags = new List<Tag>();
            ErrorCode = DriverErrorCodes.NoError;
        }

        public CommJob Job { get; set; }

        public DriverErrorCodes ErrorCode { get; set; }

        public List<Tag> ChangedTags { get; set; }

        /// <summary>Set when the error concerns the whole station, not only this job.</summary>
        public bool GeneralError { get; set; }
    }
}
