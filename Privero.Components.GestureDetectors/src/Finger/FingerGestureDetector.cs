/*
 * Combines skeleton frames, depth frames and the latest raw hand gestures into per-hand finger
 * gestures. The constructor subscribes to all three sources. Skeleton and depth updates are handed
 * to the base collector, tagged by their type. Raw gestures are only cached in a field.
 * ProcessAndUpdate walks resultPool, picks out the skeleton array and depth image stored under
 * each key, runs the tracker and raises FingerGestureUpdated. The handlers and the processing pass
 * all lock on this instance, so the cached raw gestures cannot change partway through a pass.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Gestures;
using Privero.Components.Common.Detectors;
using Privero.Components.Common.Configurables;
using Privero.Components.NIContext;

using Emgu.CV;
using Emgu.CV.Structure;

namespace Privero.Components.GestureDetectors.Finger {
    /// <summary>
    /// The configuration properties below read and write the tracker's fields directly, so changes
    /// take effect on the next ProcessGestures call.
    /// </summary>
    public class FingerGestureDetector : AbstractDetectorAndProducer {
        private SkeletonProvider skeletonProvider;
        private RawGestureDetectorNI rawGestureDetectorNI;
        private DepthProducerNI depthProducerNI;
        private RawHandGesture[] rawHandGestures;
        private FingerGestureTracker fingerGestureTracker = new FingerGestureTracker();

        public SliderRange SmoothingSlider {
            get {
                return fingerGestureTracker.smoothingSlider;
            }
            set {
                fingerGestureTracker.smoothingSlider = value;
            }
        }

        /// <summary>
        /// Passes through to the tracker's slider. Larger values damp hand motion more: with 0.05,
        /// a 20-unit move keeps about 60% of the previous position.
        /// </summary>
        public float Smoothing {
            get {
                return (float)SmoothingSlider.CurrentValue;
            }
            set {
                SmoothingSlider.CurrentValue = value;
            }
        }

        /// <summary>
        /// Passed with the shoulder depth to SetRelativeRange on every gesture whose skeleton has a
        /// shoulder, neck or head joint.
        /// </summary>
        public float ThresholdToBody {
            get {
                return fingerGestureTracker.threadToBody;
            }
            set {
                fingerGestureTracker.threadToBody = value;
            }
        }

        public float TrackingRange {
            get {
                return fingerGestureTracker.trackingRange;
            }
            set {
                fingerGestureTracker.trackingRange = value;
            }
        }

        public FingerGestureAlgoEnum FingerGestureAlgo {
            get {
                return fingerGestureTracker.fingerGestureAlgo;
            }
            set {
                fingerGestureTracker.fingerGestureAlgo = value;
            }
        }

        /// <summary>
        /// A default tracking range of 1500 matches the tracker's own initial value.
        /// </summary>
        public FingerGestureDetector(SkeletonProvider skeletonProvider, DepthProducerNI depthProducerNI, RawGestureDetectorNI rawGestureDetectorNI) : this(skeletonProvider, depthProducerNI, rawGestureDetectorNI, 1500) { }

        public FingerGestureDetector(SkeletonProvider skeletonProvider, DepthProducerNI depthProducerNI, RawGestureDetectorNI rawGestureDetectorNI, float trackingRange) {
            this.skeletonProvider = skeletonProvider;
            this.skeletonProvider.SkeletonUpdated += OnSkeletonUpdated;
            this.depthProducerNI = depthProducerNI;
            this.depthProducerNI.DepthUpdated += OnDepthUpdated;
            this.rawGestureDetectorNI = rawGestureDetectorNI;
            this.rawGestureDetectorNI.RawGestureUpdated += OnRawGestureUpdated;

            this.TrackingRange = trackingRange;
            this.Smoothing = 0.05f;
        }

        /// <summary>
        /// These two types must match the type tags the handlers pass and the exact types
        /// ProcessAndUpdate searches for.
        /// </summary>
        protected override void InitializeResultCollection() {
            base.InitializeResultCollection(typeof(Skeleton[]), typeof(Image<Gray, UInt16>));
        }

        public event EventHandler<FingerGestureDataFlowEventArg> FingerGestureUpdated;

        private void OnDepthUpdated(object sender, DepthDataFlowEventArg e) {
            lock (this) {
                // A null result is still forwarded with its timestamp. Because the lookup in
                // ProcessAndUpdate skips nulls, that key then produces an empty gesture event.
                if (e.IsNullResult) base.ReceiveAnyUpdate(null, typeof(Image<Gray, UInt16>), e.TimeStamp);
                else base.ReceiveAnyUpdate(e.Depth, typeof(Image<Gray, UInt16>), e.TimeStamp);
            }
        }

        private void OnSkeletonUpdated(object sender, SkeletonDataFlowEventArg e) {
            lock (this) {
                if (e.IsNullResult) base.ReceiveAnyUpdate(null, typeof(Skeleton[]), e.TimeStamp);
                else base.ReceiveAnyUpdate(e.Skeletons, typeof(Skeleton[]), e.TimeStamp);
            }
        }

        private void OnRawGestureUpdated(object sender, RawGestureDataFlowEventArg e) {
            lock (this) {
                // Only the most recent array is kept; each update replaces it.
                rawHandGestures = e.RawHandGestures;
            }
        }


        protected override void ProcessAndUpdate() {
            // With no subscribers the pass returns before touching the pool, and the cached raw
            // gestures are not cleared.
            EventHandler<FingerGestureDataFlowEventArg> handler = FingerGestureUpdated;
            if (handler == null) return;

            lock (this) {
                foreach (KeyValuePair<long, object[]> data in resultPool) {
                    List<object> tmpResult = data.Value.ToList();
                    // The match is on the exact runtime type, so an object of a derived type would
                    // not be found.
                    var skeletons = tmpResult.Find((s) => { return s != null && s.GetType().Equals(typeof(Skeleton[])); });
                    var depths = tmpResult.Find((d) => { return d != null && d.GetType().Equals(typeof(Image<Gray, UInt16>)); });
                    if (skeletons == null || depths == null) {
                        // An empty array is still raised, so listeners get one event for each key
                        // even when a frame is incomplete.
                        handler(this, new FingerGestureDataFlowEventArg(new FingerGesture[0], data.Key));
                    }
                    else {
                        FingerGesture[] fingerGestures = fingerGestureTracker.ProcessGestures(skeletons as Skeleton[], depths as Image<Gray, UInt16>, rawHandGestures);
                        handler(this, new FingerGestureDataFlowEventArg(fingerGestures, data.Key));
                    }
                }
                // The raw gestures apply only to the pass that follows their arrival. Clearing
                // them here stops a stale gesture from attaching to later frames.
                rawHandGestures = null;
            }
        }
    }
}
