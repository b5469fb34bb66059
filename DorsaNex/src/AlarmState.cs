/*
 * Bit flags describing an alarm, so several states can be set together in one value.
 */
using System;
using System.Runtime.CompilerServices;

namespace DorsaNex
{
	[Flags]
	public enum AlarmState
	{
		Undefined = 0,
		Enabled = 1,
		Acknowledged = 2,
		Confirmed = 4,
		Active = 8,
		Suppressed = 16,
		Shelved = 32,
		HighHigh = 64,
		High = 128,
		Low = 256,
		LowLow = 512,
		/// <summary>
		/// 64+128+256+512: masks all four limit bits at once.
		/// </summary>
		Limits = 960,
		Deleted = 1024
	}
}
