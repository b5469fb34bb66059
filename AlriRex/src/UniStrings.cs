namespace AlriRex
{
    /// <summary>Texts the historian writes into its records.</summary>
    internal static class UniStrings
    {
        /// <summary>The Status column of a recorded value: its status code.</summary>
        internal static string StatusCodeItem => "{0}";
    }
}
