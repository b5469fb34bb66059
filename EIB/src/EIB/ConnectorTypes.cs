namespace EIB
{
	/// <summary>
	/// Defines the connector types to be used for communication
	/// </summary>
	public enum ConnectorTypes : byte
	{
		/// <summary>
		/// KNX IP routing connection
		/// </summary>
		KnxIpRouting = 0,
		/// <summary>
		/// KNX IP tunneling connection
		/// </summary>
		KnxIpTunneling,
	}
}
