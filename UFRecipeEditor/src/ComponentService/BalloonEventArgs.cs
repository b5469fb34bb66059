namespace UFRecipeEditor.ComponentService
{
    using System;

    /// <summary>
    /// Balloon event argument
    /// </summary>
    public class BalloonEventArgs : EventArgs
    {
        /// <summary>
        /// Message text
        /// </summary>
        public string Message;

        /// <summary>
        /// Message icon
        /// </summary>
        public System.Windows.Forms.ToolTipIcon Icon;

        /// <summary>
        /// Balloon event argument
        /// </summary>
        public BalloonEventArgs()
            : base()
        {
            // Starts as empty rather than null so handlers can read or append to Message without a
            // null check when no text is set.
            this.Message = string.Empty;
        }
    }
}
