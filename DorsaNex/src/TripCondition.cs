/*
 * Six comparison kinds, implicitly numbered 0 to 5 in the order declared.
 */
using System.Runtime.CompilerServices;

namespace DorsaNex
{
	public enum TripCondition
	{
		Equals,
		GreaterThan,
		LessThan,
		GreaterThanOrEqual,
		LessThanOrEqual,
		NotEqual
	}
}
