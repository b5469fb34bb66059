/*
 * Holds two shared constants, a tag name and a separator character, set once in the static
 * constructor.
 */
namespace WPFUtilities
{
    public abstract class ListSerializationHelper
    {
        public static readonly string tagListSelection;
        public static readonly char tagSelectionSeparator;

        static ListSerializationHelper()
        {
            tagListSelection = @"ListSelection";
            tagSelectionSeparator = '|';
        }
    }
}
