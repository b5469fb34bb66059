/**
 * This detector is here to manage depth data stream
 */
using System;
using System.Collections.Generic;
using Emgu.CV;
using Emgu.CV.Structure;
using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Detectors;
using Privero.Components.NIContext.Dataflow;

namespace Privero.Components.NIContext
{

    /// <summary>
    /// Handles depth image capture via NI context
    /// </summary>
    public class DepthProducerNI : AbstractDetectorAndProducer
    {
        /// <summary>
        /// Creates a DepthProducerNI instance
        /// </summary>
        /// <param name="context">Context handler that contains depth generator</param>
        public DepthProducerNI(NIContextHandler context)
        {
            context.StartDepthImageGrabbing(OnDepthImageEvent);
            // The size is read once here; frames arriving later are built from their own XRes and
            // YRes.
            Size = context.DepthImageSize;
        }

        /// <summary>
        /// Gets depth image size
        /// </summary>
        public ImageSize Size { get; private set; }

        /// <summary>
        /// Returns depth image width
        /// </summary>
        public int Width
        {
            get { return Size.Width; }
        }

        /// <summary>
        /// Returns depth image height
        /// </summary>
        public int Height
        {
            get { return Size.Height; }
        }

        /// <summary>
        /// Stops detection
        /// </summary>
        /// <param name="context">Context handler that contains depth generator</param>
        public void Stop(NIContextHandler context)
        {
            context.StopDepthImageGrabbing(OnDepthImageEvent);
            base.Stop();
        }

        /// <summary>
        /// Creates result pool to store results
        /// </summary>
        protected override void InitializeResultCollection()
        {
            base.InitializeResultCollection(typeof(Image<Gray, ushort>));
        }

        /// <summary>
        /// Triggered when depth image has been updated
        /// </summary>
        public event EventHandler<DepthDataFlowEventArg> DepthUpdated;

        /// <summary>
        /// Triggered when depth generator has been updated
        /// </summary>
        /// <param name="sender">Pusher of the event</param>
        /// <param name="e">Additional data</param>
        private void OnDepthImageEvent(object sender, DepthDataFlowEventArgNI e)
        {
            lock (this)
            {
                if (e.IsNullResult)
                {
                    base.ReceiveAnyUpdate(null, typeof(Image<Gray, ushort>), e.TimeStamp);
                }
                else
                {
                    // A new image per frame, so published images are not overwritten by later
                    // frames.
                    Image<Gray, ushort> depthImg = new Image<Gray, ushort>(e.XRes, e.YRes);
                    // The byte count is samples times 2 because each depth sample is a 16-bit
                    // value; e.g. 640x480 gives 307200 samples and 614400 bytes.
                    Buffer.BlockCopy(e.Depth, 0, depthImg.Data, 0, e.Depth.GetLength(0)*2);
                    base.ReceiveAnyUpdate(depthImg, typeof(Image<Gray, ushort>), e.TimeStamp);
                }
            }
        }

        /// <summary>
        /// Processes depth image and update them
        /// </summary>
        protected override void ProcessAndUpdate()
        {
           // With no subscribers or no pooled frames nothing is published.
           EventHandler<DepthDataFlowEventArg> handler = DepthUpdated;
           if (handler == null || resultPool.Count == 0)
            {
                return;
            }

            lock (this)
            {
                foreach (KeyValuePair<long, object[]> results in resultPool)
                {
                    // A null frame is stored as a null result and is never published as a depth
                    // image.
                    foreach (object result in results.Value)
                    {
                        if (result != null && result.GetType().Equals(typeof(Image<Gray, ushort>)))
                        {
                            handler(this, new DepthDataFlowEventArg(result as Image<Gray, ushort>, results.Key));
                            break;
                        }
                    }
                }
            }
        }

    }
}
