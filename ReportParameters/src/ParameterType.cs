namespace ReportParameters
{
    /// <summary>
    /// Defines the different types of values a report parameter can hold
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// Values are implicitly numbered 0 to 4; reordering changes stored numbers.
        /// </summary>
        Boolean,
        Integer,
        Decimal,
        String,
        DateTime
    }
}
