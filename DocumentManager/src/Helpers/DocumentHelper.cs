namespace DocumentManager.ComponentService.Helpers
{
    public static class DocumentHelper
    {
        /// <summary>
        /// The nearest root document (a project) at or above the given one. With ignoreFolder,
        /// the top of the chain instead. A chain with no root gives its top document.
        /// </summary>
        public static IDocument GetRootParent(IDocument document, bool ignoreFolder)
        {
            IDocument current = document;
            while (current != null && current.Parent != null && (ignoreFolder || !current.IsRoot))
                current = current.Parent;
            return current;
        }
    }
}
