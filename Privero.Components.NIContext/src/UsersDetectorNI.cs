/*
 * Converts 16-bit users maps from the context into 8-bit gray images and publishes them through
 * UsersUpdated. OnUsersMapEvent builds each image and stores it, or null, in the base class's
 * result pool under its timestamp. ProcessAndUpdate raises one event for each entry that holds an
 * image. HandsDetectorNI creates its own instance and stops it in its Stop.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using Privero.Components.Common.Dataflow;
using Privero.Components.NIContext.Dataflow;
using System;
using System.Collections.Generic;
using Privero.Components.Common.Detectors;

namespace Privero.Components.NIContext
{
    public class UsersDetectorNI : AbstractDetectorAndProducer
    {
        #region Events

        // Event Handlers
        public event EventHandler<UsersDataFlowEventArg> UsersUpdated;

        #endregion

        #region Methods

        public UsersDetectorNI(NIContextHandler context)
        {
            context.StartUsersMapGrabbing(OnUsersMapEvent);
        }

        public void Stop(NIContextHandler context)
        {
            context.StopUsersMapGrabbing(OnUsersMapEvent);
            base.Stop();
        }

        #endregion


        protected override void InitializeResultCollection()
        {
            base.InitializeResultCollection(new Type[]{typeof(Image<Gray, Byte>)});
        }

        #region Interface Event Handlers

        private void OnUsersMapEvent(object sender, UsersDataFlowEventArgNI e)
        {
            lock (this)
            {
                if (e.IsNullResult)
                {
                    base.ReceiveAnyUpdate(null, typeof(Image<Gray, Byte>), e.TimeStamp);
                }
                else
                {
                    Image<Gray, UInt16> temp = new Image<Gray, UInt16>(e.XRes, e.YRes);
                    // BlockCopy counts bytes, so the length is the element count times 2 for
                    // 16-bit values; a 640 by 480 map copies 614400 bytes.
                    Buffer.BlockCopy(e.UsersMap, 0, temp.Data, 0, e.UsersMap.GetLength(0) * 2);
                    // Only the converted 8-bit image is stored, matching the type declared in
                    // InitializeResultCollection.
                    base.ReceiveAnyUpdate(temp.Convert<Gray, Byte>(), typeof(Image<Gray, Byte>), e.TimeStamp);
                }
            }
        }

        protected override void ProcessAndUpdate()
        {
            EventHandler<UsersDataFlowEventArg> handler = UsersUpdated;
            // Returns before taking the lock when there is no subscriber or the pool is empty.
            if (handler == null || resultPool.Count == 0)
            {
                return;
            }

            lock (this)
            {
                foreach (KeyValuePair<long, object[]> entry in resultPool)
                {
                    foreach (object o in entry.Value)
                    {
                        if (o != null && o.GetType().Equals(typeof(Image<Gray, Byte>)))
                        {
                            handler.Invoke(this, new UsersDataFlowEventArg(o as Image<Gray, Byte>, entry.Key));
                            break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
