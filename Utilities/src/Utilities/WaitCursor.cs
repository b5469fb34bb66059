using System;

namespace Utilities
{
    /// <summary>
    /// The wait cursor class.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        #region Static Instance Variable - singleton
        /// <summary>
        /// The instance of the singleton.
        /// </summary>
        private static WaitCursor Instance = null;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="WaitCursor"/> class.
        /// </summary>
        public WaitCursor()
        {
            // Aquire is virtual and runs from the base constructor, so an override executes before
            // any derived constructor body and cannot rely on fields that body sets.
            Aquire();
        }

        /// <summary>
        /// Aquire the wait cursor.
        /// </summary>
        public virtual void Aquire()
        {
        }

        /// <summary>
        /// Release the cursor
        /// </summary>
        public virtual void Release()
        {
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose(false) and a non-null Instance both return before the cursor is released, so
            // Release only runs on an explicit Dispose while Instance is null.
            if (disposing == false || Instance != null)
                return;

            // get rid of managed resources
            GC.SuppressFinalize(this);

            // release the cursor
            Release();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // Dispose passes true, so a finalizer path calling Dispose(false) never reaches
            // Release.
            Dispose(true);
        }
    }
}
