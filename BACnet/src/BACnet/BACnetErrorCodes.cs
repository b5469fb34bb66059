using System;
using System.Collections.Generic;


namespace BACnet
{
	/// <summary>
	/// Error-Code = &lt;one of the following clauses&gt;
	///
	/// 
	/// Service-specific error codes - these codes, when returned, are specific to a particular service. The optional additional data may be used to provide further context-dependent information.
	/// 
	/// 
	/// 
	/// Miscellaneous error codes - these codes, when returned, are not associated with any particular service. They may be returned instead of any service-specific error code whenever appropriate. The optional additional data may be used to provide further context-dependent information.
	/// 
	/// 
	/// No-Space-For-Object - A device limitation has been exceeded. This code shall be used when processing cannot be completed because there is not enough available space in the device to hold an additional database object either temporarily or permanently.
	/// 
	/// No-Space-To-Add-List-Element - A device limitation has been exceeded. This code shall be used when processing cannot be completed because there is not enough available space in the device to the elements in a BACnetList.
	/// 
	/// 
	/// 
	/// 
	/// Vendor-Proprietary error codes - these codes, when returned, are based upon the value of the vendor-id of the product, as returned in the Vendor_Identifier property of the Device object. Vendor-defined codes are indicated by encoding the vendor-id as Error-Proprietary+1. For example, a code of Error-Proprietary+219 indicates a vendor-defined code for the BACnet vendor with vendor-id 218.
	/// </summary>
	public enum BACnetErrorCodes
	{
        /// <summary>
        /// Each value is fixed explicitly from 1000 upward. Code that stores or compares the number
        /// depends on it, so add new codes at the end rather than renumbering.
        /// </summary>
        ErrorTxWrite = 1000, // Error in tx write
        ErrorUnexpectedInvokeId = 1001, // Unexpected invoke id
        ErrorProtocolError = 1002,              // Protocol error
        /// <summary>
        /// These codes have no inline comments. Only the names show what each one means.
        /// </summary>
        ErrorUnknownProperty = 1003,
        ErrorWriteAccessDenied = 1004,
        ErrorValueOutOfRange = 1005,
        ErrorInvalidDataType = 1006,
        ErrorCovSubscriptionFailed = 1007,
        ErrorBACnetTimeOut = 1008,
        ErrorWhoHasFailed = 1009,
        ErrorWhoHisFailed = 1010,
        ErrorRegisterToBBMD = 1011,
        /// <summary>
        /// This is the last code, so the next new one would take 1013.
        /// </summary>
        ErrorAllStationsOnError = 1012        
		}
}
