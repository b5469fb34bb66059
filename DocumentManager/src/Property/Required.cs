namespace DocumentManagerBase.Property
{
    /// <summary>
    /// How property editors mark a required property: the symbol shown beside its name and the
    /// tag that identifies it. A document sets them when it is created.
    /// </summary>
    public static class Required
    {
        public static char Symbol;

        public static char Tag;
    }
}
