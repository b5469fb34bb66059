namespace JalvoVo
{
    /// <summary>Texts that are the same in every locale (the namespace of a server's own results).</summary>
    internal static class LocaleIndependantLookups
    {
        internal const string EmptyString = "";
    }
}
