namespace EIB
{
	/// <summary>
	/// Define EIB-bus specific errors 
	/// </summary>
	public enum EIB_ERROR_CODES
	{
		/// <summary>
		/// FalconException: Error while reading/writing to device
		/// </summary>
		DeviceWriteErrorWriteError = 1001,
		/// <summary>
		/// FalconException: Corrupted write/read message
		/// </summary>
		DeviceWriteErrorInvalidMessage = 1002,
		/// <summary>
		/// FalconException: Driver not initialized before usage
		/// </summary>
		DeviceWriteErrorDriverNotOpen = 1003,
		/// <summary>
		/// FalconException: Queue overflow while writing to device
		/// </summary>
		DeviceWriteErrorQueueOverflow = 1004,
		/// <summary>
		/// FalconException: unknown error
		/// </summary>
		DeviceWriteErrorUnexpectedError = 1255,
		/// <summary>
		/// FalconConfirmationException: Error on reading onto device
		/// </summary>
		DeviceFalconErrorConfirmationRead = 2001,
		/// <summary>
		/// FalconConfirmationException: Error on writing onto device
		/// </summary>
		DeviceFalconErrorConfirmationWrite = 2002,
		/// <summary>
		/// FalconConfirmationException: Falcon connection to device broken
		/// </summary>
		DeviceFalconErrorConnectionBroken = 2003,
		/// <summary>
		/// FalconConfirmationException: Falcon timed out reading from device
		/// </summary>
		DeviceFalconErrorTimeOut = 2004
	};
}
