namespace UFRecipeExecuter
{
    internal static class Constracts
    {
        /// <summary>Where a resource text breaks its line.</summary>
        internal const string NewLine = @"\n";

        /// <summary>The row filter of one stored recipe: its key column and Guid.</summary>
        internal const string FilterByGuidTemplate = "{0} = '{1}'";
    }
}
