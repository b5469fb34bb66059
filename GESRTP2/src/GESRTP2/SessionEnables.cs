/*
 * Session switch values with an int underlying type: TERMINATE is 0, ESTABLISH is 1.
 */
namespace GESRTP2
{
	public enum SessionEnables
	{
		TERMINATE,
		ESTABLISH
	}
}
