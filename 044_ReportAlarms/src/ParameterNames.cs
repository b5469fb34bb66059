namespace ReportAlarms
{
	/// <summary>
	/// Keys shared by callers and the report; renaming one breaks the lookup on the other side.
	/// </summary>
	public static class ParameterNames
	{
		public const string DateFrom = "DateFrom";

		public const string DateTo = "DateTo";

		public const string Period = "Period";

		public const string Source = "Source";
	}
}
