/*
 * String constants naming report parameters, each value identical to its constant's name.
 */
namespace ReportAlarms
{
	public static class ParameterNames
	{
		public const string StartDate = "StartDate";

		public const string EndDate = "EndDate";

		public const string Period = "Period";

		public const string Filter = "Filter";
	}
}
