namespace RenbeTo.PlciDotNet
{
    using System;

    /// <summary>
    /// Provides a handle to a subscription.
    /// </summary>
    public class Subscription : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool); any later call returns early.
        /// </summary>
        bool disposed = false;
        /// <summary>
        /// Initializes a new instance of the Subscription class.
        /// </summary>
        /// <param name="inSubscriptionPtr">The C++ subscription pointer value.</param>
        public Subscription(IntPtr inSubscriptionPtr)
        {
            this.SubscriptionIntPtr = inSubscriptionPtr;
        }

        /// <summary>
        /// Finalizes an instance of the Subscription class.
        /// </summary>
        ~Subscription()
        {
            this.Dispose(disposing: false);
        }

        /// <summary>
        /// Gets the Pointer of this Subscription instance.
        /// </summary>
        internal IntPtr SubscriptionIntPtr { get; private set; }

        /// <summary>
        /// Returns the address of the Pointer of this Subscription instance as string.
        /// </summary>
        public override string ToString()
        {
            // "X8" pads to at least eight hex digits; a larger 64-bit pointer prints all of its
            // digits. After Dispose this yields "00000000".
            return this.SubscriptionIntPtr.ToString("X8");
        }

        /// <summary>
        /// Releases all resources used by this Subscription.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this Subscription.
        /// </summary>
        /// <param name="disposing">True ... release all resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            // Only the managed handle is cleared; nothing is released in the bridge here.
            this.SubscriptionIntPtr = IntPtr.Zero;

            this.disposed = true;
        }
    }
}
