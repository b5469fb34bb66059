/*
 * Holds a batch of audit data items together with the start and end of a time span, both kept as
 * raw DateTime tick counts. The object is only a container: fields are read and replaced through
 * plain properties, with no checks or ordering between start and end.
 */
using System;
using System.Collections.Generic;

namespace WebNExTHMI.PlatformComponents
{
    public class ServerAuditDataItemModel
    {
        private List<AuditDataItemModel> fItems;
        private long fStartDateTimeTicks;
        private long fEndDateTimeTicks;

        public List<AuditDataItemModel> Items
        {
            get { return fItems; }
            set { fItems = value; }
        }

        public ServerAuditDataItemModel()
        {
            // DateTime.MinValue.Ticks is 0, so an unassigned bound reads as 0.
            fStartDateTimeTicks = DateTime.MinValue.Ticks;
            fEndDateTimeTicks = DateTime.MinValue.Ticks;
            // A new instance starts with an empty, non-null list. The Items setter can later
            // replace it with any list, including null.
            fItems = new List<AuditDataItemModel>();
        }

        /// <summary>
        /// Ticks count 100-nanosecond intervals since 0001-01-01, so new
        /// DateTime(StartDateTimeTicks) recovers the date.
        /// </summary>
        public long StartDateTimeTicks
        {
            get
            {
                return fStartDateTimeTicks;
            }

            set
            {
                fStartDateTimeTicks = value;
            }
        }

        public long EndDateTimeTicks
        {
            get
            {
                return fEndDateTimeTicks;
            }

            set
            {
                fEndDateTimeTicks = value;
            }
        }
    }
}
