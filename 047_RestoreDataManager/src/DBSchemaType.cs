namespace RestoreDataManager
{
	/// <summary>
	/// Members take implicit values 0 to 2, so reordering changes them.
	/// </summary>
	public enum DBSchemaType
	{
		Historian,
		EventLogger,
		DataLogger
	}
}
