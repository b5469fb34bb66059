namespace IEC60870_5_104
{
  /// <summary>
  /// type of information format.
  /// </summary>
  public enum CFFormats:int{
    /// <summary>
    /// I type.
    /// </summary>
    I = 0
    /// <summary>
    /// S type.
    /// </summary>
    ,S = 1
    /// <summary>
    /// U type.
    /// </summary>
    ,U=3
  };
}
