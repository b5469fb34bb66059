namespace JalvoVo
{
    /// <summary>
    /// Values are const, so callers compile them in; changing one requires rebuilding dependents.
    /// </summary>
    public static class Namespaces
    {
        public const string ServerModel = "http://vendor.example/UFUAServer/Model";
        public const string Empty = @"http://vendor.example/UFUAServer/Empty";
        /// <summary>The OPC UA standard namespace (index 0).</summary>
        public const string OpcUa = Opc.Ua.Namespaces.OpcUa;
    }
}
