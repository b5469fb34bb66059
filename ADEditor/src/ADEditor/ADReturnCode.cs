namespace ADEditor
{
    /// <summary>
    /// The result of an edit of the alarm dispatcher's settings.
    /// </summary>
    public enum ADReturnCode
    {
        Ok,
        /// <summary>No settings document is open.</summary>
        NoDocument,
        /// <summary>The object to add is there already.</summary>
        Exist,
        /// <summary>Other objects still use the object to remove.</summary>
        ObjectUsed,
        /// <summary>There is no such object.</summary>
        NoObject
    }
}
