namespace Utilities.Constants
{
    public static class CommConstants
    {
        /// <summary>
        /// A progress line on the console: {0} the time, {1} the step, {2} the percentage done.
        /// </summary>
        public const string StatusPrint = "{0:G} {1} {2}%";

        public const string Tab = "\t";
    }
}
