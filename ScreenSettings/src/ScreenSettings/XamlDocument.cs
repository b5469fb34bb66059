namespace ScreenSettings
{
    /// <summary>
    /// The XAML text of a screen and the file it belongs to.
    /// </summary>
    public class XamlDocument
    {
        public XamlDocument(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string SourceText { get; private set; }

        public void InitializeSourceText(string sourceText)
        {
            SourceText = sourceText;
        }
    }
}
