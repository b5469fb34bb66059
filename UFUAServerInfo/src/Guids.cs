using System;

namespace UFUAServerInfo
{
    /// <summary>
    /// Holds the GUIDs that represent the techno for the client server
    /// </summary>
    public abstract class Guids
    {
        /// <summary>
        /// The reserved root node term: Tags
        /// </summary>
        public static Guid RootTagsGuid = new Guid("{3FEEAAAC-0661-4deb-8F3C-8D30427A35F6}");
        /// <summary>
        /// The reserved root node term: Drivers
        /// </summary>
        public static Guid RootDriversGuid = new Guid("{1A0592C2-6265-4cf6-B939-08E82A3D31EF}");
        /// <summary>
        /// The reserved root node term: Alarms
        /// </summary>
        public static Guid RootAlarmsGuid = new Guid("{1E994C71-DB8B-44db-9EC3-EFDE362FD8CC}");
        /// <summary>
        /// The reserved root node term: Diagnostic
        /// </summary>
        public static Guid RootDiagnosticGuid = new Guid("{C13B0434-CCD6-47fd-8D3B-5D513A37D278}");
        /// <summary>
        /// The reserved root node term: System
        /// </summary>
        public static Guid SystemTagsGuid = new Guid("{B83A8376-E355-48c9-88D3-ECBEB0A2EB4D}");
    }
}
