/*
 * Holds a bounded numeric setting, keeping CurrentValue clamped to [Lower, Upper] and raising
 * ValueChanged on every assignment, even when the value is unchanged.
 */
using System;
using System.Linq;

namespace Privero.Components.Common.Configurables
{
    public class SliderRange
    {
		private double currentValue;
        public double Lower { get; private set; }
        public double Upper { get; private set; }
        public double Step { get; private set; }

        public double CurrentValue
        {
            get { return currentValue; }
            set
            {
                // With bounds 0 and 10, 15 becomes 10 and -3 becomes 0. Step plays no part, so a
                // value need not fall on a step.
                currentValue = Math.Min(Math.Max(value, Lower), Upper);
                if (ValueChanged != null)
                {
                    ValueChanged(this, new EventArgs());
                }
            }
        }
		
		public EventHandler ValueChanged;

        public SliderRange(double lower, double upper, double step, double defaultVal)
        {
            Lower = lower;
            Upper = upper;
            Step = step;
            // This is assigned last so that the default is clamped by the bounds set just above.
            CurrentValue = defaultVal;
        }
    }
}
