namespace UFUAServerInfo
{
    /// <summary>
    /// The version of this assembly, as text.
    /// </summary>
    public static class AssemblyInfo
    {
        public static readonly string Version = typeof(AssemblyInfo).Assembly.GetName().Version.ToString();
    }
}
