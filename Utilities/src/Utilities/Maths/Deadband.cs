using System;

namespace Utilities.Maths
{
    /// <summary>
    /// Whether a value moved away from a reference value by more than a deadband.
    /// </summary>
    public class Deadband
    {
        private readonly double lastValue;
        private readonly double value;
        private readonly double deadband;

        public Deadband(double lastValue, double value, double deadband)
        {
            this.lastValue = lastValue;
            this.value = value;
            this.deadband = deadband;
        }

        /// <summary>
        /// When set, a change exactly equal to the deadband does not exceed it.
        /// </summary>
        public bool TreatEqualLikeFalse { get; set; }

        /// <summary>
        /// When set, the size of the change is compared with the size of the deadband, whatever
        /// their signs. When not, the change must go the deadband's way: up past a positive one,
        /// down past a negative one.
        /// </summary>
        public bool AbsoluteDeadband { get; set; }

        /// <summary>
        /// The deadband taken as an absolute amount.
        /// </summary>
        public bool IsExceeded()
        {
            return Exceeds(value - lastValue, deadband);
        }

        /// <summary>
        /// The deadband taken as a percentage of range (a span, or the value it is a percentage
        /// of).
        /// </summary>
        public bool IsExceeded(double range)
        {
            return Exceeds(value - lastValue, deadband * Math.Abs(range) / 100d);
        }

        private bool Exceeds(double change, double limit)
        {
            if (AbsoluteDeadband || limit == 0d)
            {
                change = Math.Abs(change);
                limit = Math.Abs(limit);
            }
            else if (limit < 0d)
            {
                change = -change;
                limit = -limit;
            }
            return TreatEqualLikeFalse ? change > limit : change >= limit;
        }
    }
}
