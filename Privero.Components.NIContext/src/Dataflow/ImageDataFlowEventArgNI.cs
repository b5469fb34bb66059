/*
 * Holds one raw image frame with its width, height and timestamp. A null buffer sets IsNullResult,
 * so consumers can test that flag instead of the array.
 */
using Privero.Components.Common.Dataflow;

namespace Privero.Components.NIContext.Dataflow
{
    internal class ImageDataFlowEventArgNI : DataFlowEventArg
    {
        internal ImageDataFlowEventArgNI(byte[] image, int nXRes, int nYRes, long timestamp) : base(timestamp)
        {
            if (image == null)
            {
                IsNullResult = true;
            }
            else
            {
                IsNullResult = false;
            }

            // The array is stored by reference, not copied, and XRes and YRes are not checked
            // against its length.
            Image = image;
            XRes = nXRes;
            YRes = nYRes;
        }

        /// <summary>
        /// Contains raw data image
        /// </summary>
        internal byte[] Image { get; private set; }

        /// <summary>
        /// Contains image width
        /// </summary>
        internal int XRes { get; private set; }

        /// <summary>
        /// Contains image height
        /// </summary>
        internal int YRes { get; private set; }
    }
}
