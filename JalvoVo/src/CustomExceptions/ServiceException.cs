/*
 * Application exception type; its constructors forward any message and inner exception unchanged
 * to the base Exception.
 */
using System;

namespace CustomExceptions
{
	// Token: 0x02000003 RID: 3
	internal class ServiceException : Exception
	{
		public ServiceException()
		{
		}

		public ServiceException(string message) : base(message)
		{
		}

		public ServiceException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
