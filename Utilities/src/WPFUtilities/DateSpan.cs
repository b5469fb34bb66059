namespace WPFUtilities
{
    /// <summary>
    /// The time ranges a user picks for history views, counted back from now.
    /// </summary>
    public enum DateSpan
    {
        AllData,
        Last1Hour,
        Last6Hours,
        Last12Hours,
        Last24Hours,
        Last30Days,
        Last365Days
    }
}
