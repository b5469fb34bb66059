namespace UFUserEditor.Properties
{
    /// <summary>
    /// The log name and messages of the user editor.
    /// </summary>
    internal static class Resources
    {
        internal static string UserManager => "UserManager";

        internal static string ErrorValidatingDocument => "The user document {0} does not belong to this project.";

        internal static string ErrorReadingDocument => "The user document {0} cannot be read.";

        internal static string ErrorOpeningSharedRepository => "The shared user repository {0} cannot be opened.";
    }
}
