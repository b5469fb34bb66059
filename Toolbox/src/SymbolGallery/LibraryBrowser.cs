namespace SymbolGallery
{
    /// <summary>
    /// The browser of the symbol libraries. The scripting API (LandeVo ScreenContainer.AddSymbol)
    /// asks it, through a dynamic call, to check a library before one of its symbols is copied;
    /// the name of that call is kept in the product's hidden string table, so no member is
    /// written here and the call fails: a symbol is then only linked, never copied.
    /// </summary>
    public static class LibraryBrowser
    {
    }
}
