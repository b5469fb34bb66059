namespace UFInterfaces.Tags.TagQualities
{
    /// <summary>
    /// The tag quality constants; the runtime imports them statically.
    /// </summary>
    public static class Quality
    {
    }
}
