/**
 * This detector is here to manage Hand/Tracking raw gesture detections
 */
using System;
using System.Collections.Generic;
using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Detectors;
using Privero.Components.Common.Gestures;
using Privero.Components.NIContext.Dataflow;
using OpenNI;

namespace Privero.Components.NIContext
{
    /// <summary>
    /// Handles raw gesture detection via NI context
    /// </summary>
    public class RawGestureDetectorNI : AbstractDetectorAndProducer, RawGestureProvider
    {
        /// <summary>
        /// Creates a RawGestureDetectorNI instance
        /// </summary>
        /// <param name="context">Context handler that contains raw gesture generator</param>
        public RawGestureDetectorNI(NIContextHandler context)
        {
            // Registers OnRawGestureEvent with the context so gesture batches start arriving; pass
            // the same context to Stop so the same handler is removed.
            context.StartRawGestureGenerating(OnRawGestureEvent);
        }

        /// <summary>
        /// Stops detection
        /// </summary>
        /// <param name="context">Context handler that contains raw gesture generator</param>
        public void Stop(NIContextHandler context)
        {
            // Unregisters from the context before the base stops, so no new batches are stored by
            // the handler after stopping.
            context.StopRawGestureGenerating(OnRawGestureEvent);
            base.Stop();
        }

        /// <summary>
        /// Creates result pool to store results
        /// </summary>
        protected override void InitializeResultCollection()
        {
            // The pool is set up for RawGestureNI[]; ProcessAndUpdate matches stored results
            // against this exact type.
            base.InitializeResultCollection(typeof(RawGestureNI[]));
        }

        /// <summary>
        /// Triggered when raw gesture has been updated
        /// </summary>
        public event EventHandler<RawGestureDataFlowEventArg> RawGestureUpdated;

        /// <summary>
        /// Triggered when raw gesture generator has been updated
        /// </summary>
        /// <param name="sender">Pusher of the event</param>
        /// <param name="e">Additional data</param>
        private void OnRawGestureEvent(object sender, RawGestureDataFlowEventArgNI e)
        {
            // Takes the same instance lock ProcessAndUpdate holds while walking resultPool, so
            // storing and reading results cannot interleave.
            lock (this)
            {
                // A null batch is still stored under its timestamp, so the next pass raises an
                // event with an empty gesture array for that time.
                if (e.IsNullResult)
                {
                    base.ReceiveAnyUpdate(null, typeof(RawGestureNI[]), e.TimeStamp);
                }
                else
                {
                    base.ReceiveAnyUpdate(e.RawGestureNIs, typeof(RawGestureNI[]), e.TimeStamp);
                }
            }

            // Called after the lock is released, on every received event; the depth and skeleton
            // producers in this document make no such call.
            base.ActivateProcessingThreadOnce();
        }

        /// <summary>
        /// Processes raw gestures and update them
        /// </summary>
        protected override void ProcessAndUpdate()
        {

            // Copying the delegate to a local means the null check and the later invocations use
            // the same subscriber list; with no subscribers the pool is not read.
            EventHandler<RawGestureDataFlowEventArg> handler = RawGestureUpdated;
            if (handler == null)
            {
                return;
            }

            lock (this)
            {
                foreach (KeyValuePair<long, object[]> results in resultPool)
                {
                    // A null slot array or a null first slot, as stored for a null batch, still
                    // yields one event with an empty array for that timestamp.
                    if (results.Value == null || results.Value[0] == null)
                    {
                        handler(this, new RawGestureDataFlowEventArg(new RawHandGesture[0], results.Key));
                        continue;
                    }

                    foreach (object result in results.Value)
                    {
                        // Only the first RawGestureNI[] in the slot is converted; the break after
                        // it ends the scan of that slot.
                        if (result.GetType().Equals(typeof(RawGestureNI[])))
                        {
                            System.Collections.Generic.List<RawHandGesture> rawGestures = new System.Collections.Generic.List<RawHandGesture>();
                            foreach (RawGestureNI rgni in result as RawGestureNI[])
                            {
                                // Projective and real-world coordinates are narrowed to float to
                                // build each Vector3.
                                float[] position = new[] { (float)rgni.PositionProjective.X, (float)rgni.PositionProjective.Y, (float)rgni.PositionProjective.Z };
                                float[] realPosition = new[] { (float)rgni.PositionRealWorld.X, (float)rgni.PositionRealWorld.Y, (float)rgni.PositionRealWorld.Z };
                                // One source gesture yields one or two results: one per available
                                // host, or a single Undefined one when neither is available. With
                                // both flags true, two RawHandGestures share the same positions
                                // and gesture name.
                                if (rgni.IsHostSkeletonJointAvailable)
                                {
                                    // The joint's Key is passed as the id and its Value is cast by
                                    // number to JointNameEnum, so both enums must share numbering.
                                    rawGestures.Add(new RawHandGesture(rgni.HostSkeletonJoint.Key, new Vector3(position), new Vector3(realPosition), (JointNameEnum)rgni.HostSkeletonJoint.Value, rgni.RawGestureName));
                                }

                                if (rgni.IsHostHandJointAvailable)
                                {
                                    rawGestures.Add(
                                        new RawHandGesture(
                                            rgni.HostHandJoint,
                                            new Vector3(position),
                                            new Vector3(realPosition),
                                            JointNameEnum.HandSkeletonTrack,
                                            rgni.RawGestureName));
                                }

                                if (!rgni.IsHostHandJointAvailable && !rgni.IsHostSkeletonJointAvailable)
                                {
                                    // With no host available, HostHandJoint is still passed as the
                                    // id.
                                    rawGestures.Add(new RawHandGesture(rgni.HostHandJoint, new Vector3(position), new Vector3(realPosition), JointNameEnum.Undefined, rgni.RawGestureName));
                                }
                            }

                            // An empty input array gives an empty list, so both branches raise an
                            // event and subscribers get one event per pooled timestamp.
                            if (rawGestures.Count > 0)
                            {
                                handler(this, new RawGestureDataFlowEventArg(rawGestures.ToArray(), results.Key));
                            }
                            else
                            {
                                handler(this, new RawGestureDataFlowEventArg(new RawHandGesture[0], results.Key));
                            }

                            break;
                        }
                    }

                }
            }
        }
    }
}
