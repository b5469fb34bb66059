/*
 * Pairs a list of audit log entries with a start and end tick count, with the same shape as the
 * audit data item model. Setters store values as given, so nothing enforces that the start
 * precedes the end.
 */
using System;
using System.Collections.Generic;


namespace WebNExTHMI.PlatformComponents
{
    public class ServerAuditLogItem
    {
        private List<AuditLogItem> fItems;

        private long fStartDateTimeTicks;
        private long fEndDateTimeTicks;

        public List<AuditLogItem> Items
        {
            get { return fItems; }
            set { fItems = value; }
        }

        public ServerAuditLogItem()
        {
            // Both bounds begin at tick 0, the value of DateTime.MinValue.
            fStartDateTimeTicks = DateTime.MinValue.Ticks;
            fEndDateTimeTicks = DateTime.MinValue.Ticks;
            // Items is non-null until a caller assigns another value through the setter.
            fItems = new List<AuditLogItem>();
        }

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

        /// <summary>
        /// Raw ticks are kept as a long rather than a DateTime. A caller converts the value with
        /// new DateTime(EndDateTimeTicks).
        /// </summary>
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
