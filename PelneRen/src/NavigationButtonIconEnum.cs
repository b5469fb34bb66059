namespace PelneRen
{
    /// <summary>
    /// Icons which a navigation button can show
    /// </summary>
    public enum NavigationButtonIconEnum
    {
        /// <summary>
        /// These values are what XAML and bindings store, so changing them would break existing
        /// settings.
        /// </summary>
        None = 0,
        Close = 1,
        ArrowLeft = 2,
        ArrowRight = 3,
        ArrowUp = 4,
        ArrowDown = 5,
        ArrowHeadLeft = 6,
        ArrowHeadRight = 7,
        ArrowHeadUp = 8,
        ArrowHeadDown = 9
    }
}
