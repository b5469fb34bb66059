namespace RestoreDataManager
{
	/// <summary>
	/// Members take implicit values 0 to 2, so reordering changes them.
	/// </summary>
	public enum DBSchemaType
	{
		Historian,
		EventLogger,
		DataLogger,
		// The names the historian logger (its audit data items) and the event logger (its audit
		// log items) give their schemas; the restore tool reads the same numbers.
		Redundancy = Historian,
		UFUAHistorianData = EventLogger
	}
}
