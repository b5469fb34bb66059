/*
 * Defines a start and end time that is serialized by data contract through its private fields
 * rather than its properties. DataContractSerializer does not run the constructor, so the MinValue
 * defaults apply only to instances built in code.
 */
using System;
using System.Runtime.Serialization;

namespace WPFUtilities
{
    [DataContract(Name = @"TimeRange")]
    public class TimeRange
    {
        [DataMember]
        private DateTime dateTimeStart;

        [DataMember]
        private DateTime dateTimeEnd;

		public DateTime DateTimeStart
        {
            get { return dateTimeStart; }
            set
            {
                // An unchanged value returns early; the setter has no other side effect.
                if (dateTimeStart == value) return;

                dateTimeStart = value;
            }
        }

        public DateTime DateTimeEnd
        {
            get { return dateTimeEnd; }
            set
            {
                if (dateTimeEnd == value) return;

                dateTimeEnd = value;
            }
        }

        public TimeRange()
        {
            // Neither the constructor nor the setters check that the start comes before the end.
            this.dateTimeStart = DateTime.MinValue;
            this.dateTimeEnd = DateTime.MinValue;
        }
    }
}
