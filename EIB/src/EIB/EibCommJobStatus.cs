namespace EIB {
	/// <summary>
	/// Possible status of a job, for processing EIB Variable.
	/// 
	/// Each driver determines job by processing a itteration of the var-list
	/// and identifying required actions for a specific variable. The status indicate an 
	/// active job for specific variable. As TPS requests the action per variable, this 
	/// status may be set just before this event is raised (in case of read request).
	/// For write-request, this status indicates a task in queue to be preformed.
	/// </summary>
	public enum EibCommJobStatus : byte
	{
		/// <summary>
		/// Signal that no action is bein queued for the variable, thus this variable currently is idle 
		/// </summary>
		Idle = 0,
		/// <summary>
		/// Signal that a read request has been send to the device on the bus for this particular variable 
		/// </summary>
		ReadRequestPending,
		/// <summary>
		/// Signal that one or many write request are beeing sent to the individual devices, this variable is taking part on
		/// </summary>
		WriteRequestPending,
		/// <summary>
		/// Signal that the variable is waiting for processing it's request as it's determined to be refreshed by the driver. 
		/// 
		/// When the write request's are queued or waiting to get send out, the variable state will move directly to this package
		/// and will stay here until the driver processes the queue.
		/// </summary>
		WaitingToSendRequest
	}
}
