/*
 * Turns raw color frames from the context into RGB images and republishes them through
 * ImageUpdated. OnImageEvent copies each frame's bytes into a new image and stores it, or null for
 * a null result, in the base class's result pool under its timestamp. ProcessAndUpdate then raises
 * one event for each pool entry that holds an image. Stop must be given the context passed to the
 * constructor so the frame handler is detached.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using Privero.Components.Common.Dataflow;
using Privero.Components.NIContext.Dataflow;
using Privero.Components.Common.Detectors;
using System;
using System.Collections.Generic;

namespace Privero.Components.NIContext
{
    public class ImageProducerNI : AbstractDetectorAndProducer
    {
        #region Events

        public event EventHandler<ImageDataFlowEventArg> ImageUpdated;

        #endregion

        public ImageProducerNI(NIContextHandler context)
        {
            context.StartImageGrabbing(OnImageEvent);
        }

        public void Stop(NIContextHandler context)
        {
            context.StopImageGrabbing(OnImageEvent);
            base.Stop();
        }

        #region AbstractDetectorAndProducer Members

        protected override void InitializeResultCollection()
        {
            base.InitializeResultCollection(new Type[] { typeof(Image<Rgb, Byte>) });
        }

        #endregion

        #region Interface Event Handlers

        private void OnImageEvent(object sender, ImageDataFlowEventArgNI e)
        {
            lock (this)
            {
                if (e.IsNullResult)
                {
                    base.ReceiveAnyUpdate(null, typeof(Image<Rgb, Byte>), e.TimeStamp);
                }
                else
                {
                    Image<Rgb, Byte> t = new Image<Rgb, Byte>(e.XRes, e.YRes);
                    // The frame bytes are copied in order straight into the image buffer; for
                    // example, a 640 by 480 frame fills it with 921600 bytes.
                    Buffer.BlockCopy(e.Image, 0, t.Data, 0, e.Image.GetLength(0));
                    base.ReceiveAnyUpdate(t, typeof(Image<Rgb, Byte>), e.TimeStamp);
                }
            }
        }

        protected override void ProcessAndUpdate()
        {
            EventHandler<ImageDataFlowEventArg> handler = ImageUpdated;
            if (handler == null)
            {
                return;
            }

            lock (this)
            {
                foreach (KeyValuePair<long, object[]> entry in resultPool)
                {
                    foreach (object o in entry.Value)
                    {
                        // Only the first image in an entry is published, and an entry holding only
                        // nulls publishes nothing.
                        if (o != null && o.GetType().Equals(typeof(Image<Rgb, Byte>)))
                        {
                            handler.Invoke(this, new ImageDataFlowEventArg(o as Image<Rgb, Byte>, entry.Key));
                            break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
