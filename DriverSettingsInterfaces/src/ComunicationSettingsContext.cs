using System.Collections.Generic;
using Opc.Ua;

namespace DriverSettingsInterfaces
{
    /// <summary>
    /// Contains the driver connection settings and the tag map.
    /// </summary>
    public class ComunicationSettingsContext
    {
        public string ConnectionString { get; set; }

        /// <summary>
        /// When true, the settings are protected and the protection code applies.
        /// </summary>
        public bool bProtected { get; set; }

        /// <summary>
        /// Maps tag names to OPC UA node ids.
        /// </summary>
        public IDictionary<string, NodeId> listTag { get; set; } 
    }
}
