/*
 * Turns per-timestamp pairs of hand joints and depth frames into open/closed finger gestures and
 * raises FingerGestureUpdated with them. The three source events only store data under a lock:
 * hand and depth updates go to ReceiveAnyUpdate tagged by type and timestamp, and raw gestures are
 * kept in a field. ProcessAndUpdate then walks the inherited resultPool, matches hands and depth
 * by exact runtime type, and hands each pair to FingerGestureOnHandTracker. The tracker keeps a
 * short history per hand across calls, smooths openness and position, and uses two thresholds so
 * the open/closed state does not flicker.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Detectors;
using Privero.Components.Common.Configurables;
using Privero.Components.Common.Gestures;
using Privero.Components.NIContext;

using Emgu.CV;
using Emgu.CV.Structure;

namespace Privero.Components.GestureDetectors.Finger
{
    public class FingerGestureOnHandDetector : AbstractDetectorAndProducer
    {
        private HandsDetectorNI handsDetectorNI;
        private DepthProducerNI depthProducerNI;
        private RawGestureDetectorNI rawGestureDetectorNI;

        /// <summary>
        /// Holds only the latest raw gestures and is not tied to a timestamp. ProcessAndUpdate sets
        /// it back to null after each pass, so gestures that arrive once are used in one pass at
        /// most.
        /// </summary>
        private RawHandGesture[] rawHandGestures;
        private FingerGestureOnHandTracker fingerGestureOnHandTracker;

        /// <summary>
        /// Forwards to the tracker's slider, whose current value times 1000 is the hand movement at
        /// which position smoothing stops.
        /// </summary>
        public SliderRange SmoothingSlider
        {
            get
            {
                return fingerGestureOnHandTracker.smoothingSlider;
            }
            set
            {
                fingerGestureOnHandTracker.smoothingSlider = value;
            }
        }
        /// <summary>
        /// Reads and writes the tracker's slider value through SmoothingSlider, so a change applies
        /// from the next processed frame.
        /// </summary>
        public float Smoothing
        {
            get
            {
                return (float)SmoothingSlider.CurrentValue;
            }
            set
            {
                SmoothingSlider.CurrentValue = value;
            }
        }

        /// <summary>
        /// Handed to every FingerGesture the tracker builds.
        /// </summary>
        public float TrackingRange
        {
            get
            {
                return fingerGestureOnHandTracker.trackingRange;
            }
            set
            {
                fingerGestureOnHandTracker.trackingRange = value;
            }
        }
        /// <summary>
        /// DefectFinding calls Evaluate2, ContourAreaRatio calls Evaluate, and any other value
        /// gives an openness of 0.
        /// </summary>
        public FingerGestureAlgoEnum FingerGestureAlgo
        {
            get
            {
                return fingerGestureOnHandTracker.fingerGestureAlgo;
            }
            set
            {
                fingerGestureOnHandTracker.fingerGestureAlgo = value;
            }
        }

        public FingerGestureOnHandDetector(HandsDetectorNI handsDetectorNI, DepthProducerNI depthProducerNI, RawGestureDetectorNI rawGestureDetectorNI)
            : this(handsDetectorNI, depthProducerNI, rawGestureDetectorNI, 1500f)
        {

        }
        /// <summary>
        /// The tracker is created first because the TrackingRange setter writes into it. Handlers
        /// are attached before TrackingRange is set, so an event raised in between would use the
        /// tracker's own default, which is also 1500.
        /// </summary>
        public FingerGestureOnHandDetector(HandsDetectorNI handsDetectorNI, DepthProducerNI depthProducerNI, RawGestureDetectorNI rawGestureDetectorNI, float trackingRange)
        {
            fingerGestureOnHandTracker = new FingerGestureOnHandTracker();

            this.handsDetectorNI = handsDetectorNI;
            this.handsDetectorNI.HandsUpdated += OnHandsUpdated;

            this.depthProducerNI = depthProducerNI;
            this.depthProducerNI.DepthUpdated += OnDepthUpdated;

            this.rawGestureDetectorNI = rawGestureDetectorNI;
            this.rawGestureDetectorNI.RawGestureUpdated += OnRawGestureUpdated;

            TrackingRange = trackingRange;
        }

        /// <summary>
        /// The context argument is ignored; this only calls the parameterless Stop.
        /// </summary>
        public void Stop(NIContextHandler context)
        {
            Stop();
        }

        /// <summary>
        /// Registers the same two Type keys that OnHandsUpdated and OnDepthUpdated pass to
        /// ReceiveAnyUpdate.
        /// </summary>
        protected override void InitializeResultCollection()
        {
            InitializeResultCollection(typeof(HandJoint[]), typeof(Image<Gray, UInt16>));
        }

        public event EventHandler<FingerGestureDataFlowEventArg> FingerGestureUpdated;
        /// <summary>
        /// A null result is still passed on, with a null value, so that its timestamp is recorded
        /// too.
        /// </summary>
        void OnDepthUpdated(object sender, DepthDataFlowEventArg e)
        {
            lock (this)
            {
                if (e.IsNullResult)
                {
                    ReceiveAnyUpdate(null, typeof(Image<Gray, UInt16>), e.TimeStamp);
                }
                else
                {
                    ReceiveAnyUpdate(e.Depth, typeof(Image<Gray, UInt16>), e.TimeStamp);
                }
            }
        }
        void OnHandsUpdated(object sender, HandsDataFlowEventArg e)
        {
            lock (this)
            {
                if (e.IsNullResult)
                {
                    ReceiveAnyUpdate(null, typeof(HandJoint[]), e.TimeStamp);
                }
                else
                {
                    ReceiveAnyUpdate(e.Hands, typeof(HandJoint[]), e.TimeStamp);
                }
            }
        }
        void OnRawGestureUpdated(object sender, RawGestureDataFlowEventArg e)
        {
            lock (this)
            {
                rawHandGestures = e.RawHandGestures;
            }
        }

        /// <summary>
        /// With no subscribers this returns before the lock, so the pool is not walked,
        /// rawHandGestures is not cleared and the tracker history does not advance. Otherwise each
        /// pool entry raises exactly one event.
        /// </summary>
        protected override void ProcessAndUpdate()
        {
            EventHandler<FingerGestureDataFlowEventArg> handler = FingerGestureUpdated;
            if (handler == null)
                return;
            lock (this)
            {
                foreach (KeyValuePair<Int64, object[]> kv in resultPool)
                {
                    if (kv.Value == null)
                    {
                        //timeStamp에 꼬박꼬박 값을 돌려줘야 하기 때문
                        handler(this, new FingerGestureDataFlowEventArg(new FingerGesture[] { }, kv.Key));
                        continue;
                    }
                    var results = kv.Value.ToList();
                    
                    // Matches on the exact runtime type, so an object of a derived type would not
                    // be found.
                    object objHands = results.Find(h =>
                    {
                        if (h != null)
                        {
                            return h.GetType().Equals(typeof(HandJoint[]));
                        }
                        return false;
                    });

                    object objDepth = results.Find(d =>
                    {
                        if (d != null)
                        {
                            return d.GetType().Equals(typeof(Image<Gray, UInt16>));
                        }
                        return false;
                    });

                    // If either input is missing, an empty array is sent and the tracker is not
                    // called, so hand history stays as it was for that timestamp.
                    if (objHands == null || objDepth == null)
                    {
                        handler(this, new FingerGestureDataFlowEventArg(new FingerGesture[] { }, kv.Key));
                        continue;
                    }

                    var hand = objHands as HandJoint[];
                    var depth = objDepth as Image<Gray, UInt16>;

                    // All entries in one pass share the same rawHandGestures array.
                    FingerGesture[] gestures = fingerGestureOnHandTracker.ProcessGestures(hand, depth, rawHandGestures);

                    handler(this, new FingerGestureDataFlowEventArg(gestures, kv.Key));
                }
                rawHandGestures = null;
            }
        }

    }

    /// <summary>
    /// Keeps one history list per tracked hand, newest entry first. Each entry pairs the openness
    /// computed for that frame, which may be NaN, with the gesture produced.
    /// </summary>
    class FingerGestureOnHandTracker
    {
        /// <summary>
        /// Replaced as a whole on every ProcessGestures call, so a hand missing from one call loses
        /// its history and is treated as new when it returns.
        /// </summary>
        private List<List<KeyValuePair<double, FingerGesture>>> handsInHistory;
        internal FingerGestureAlgoEnum fingerGestureAlgo;
        private readonly int MaxHistory = 30;
        internal float trackingRange = 1500f;
        internal SliderRange smoothingSlider = new SliderRange(0.0, 1.0, 0.05f, 0.05f);

        /// <summary>
        /// Together with criteriaUpper this forms a hysteresis band. An open hand closes only when
        /// openness drops below 3.6, and a closed hand reopens only at 5.4 or above.
        /// </summary>
        private readonly double criteriaLower = 3.6;
        private readonly double criteriaUpper = 5.4;
        /// <summary>
        /// Used both as the openness-smoothing divisor and as the projective distance limit in
        /// IsSteady.
        /// </summary>
        private readonly double criteriaMove = 8;

        /// <summary>
        /// IsSteady returns false until a hand has at least this many history entries.
        /// </summary>
        private readonly int SteadyFrameCount = 2;

        public FingerGestureOnHandTracker()
        {
            handsInHistory = new List<List<KeyValuePair<double, FingerGesture>>>();
        }
        /// <summary>
        /// Returns one gesture per input hand, in input order; a null hands array throws in the
        /// foreach. The new history list is built only from hands seen in this call.
        /// </summary>
        public FingerGesture[] ProcessGestures(HandJoint[] hands, Image<Gray, UInt16> depth, RawHandGesture[] rawHandGestures)
        {
            List<FingerGesture> fingerGestures = new List<FingerGesture>();
            List<List<KeyValuePair<double, FingerGesture>>> newHandsInHistory = new List<List<KeyValuePair<double, FingerGesture>>>();

            foreach (var hand in hands)
            {
                fingerGestures.Add(ProcessGestureOfSingleHand(hand, depth, newHandsInHistory, rawHandGestures));
            }

            handsInHistory = newHandsInHistory;
            return fingerGestures.ToArray();
        }
        /// <summary>
        /// The gesture starts as open and unsmoothed, and some branches below return it unchanged.
        /// </summary>
        private FingerGesture ProcessGestureOfSingleHand(Joint hand, Image<Gray, UInt16> depth, List<List<KeyValuePair<double, FingerGesture>>> newHandsInHistory, RawHandGesture[] rawHandGestures)
        {
            var fingerGesture = new FingerGesture(hand, true, trackingRange);
            double openness = double.NaN;

            // Looked up before smoothing, using Id and JointName, which smoothing keeps unchanged.
            List<KeyValuePair<double, FingerGesture>> handInHistory = FindHandHistory(hand);
            if (hand.IsAvailable)
            {
                //Process open/close
                switch (fingerGestureAlgo)
                {
                    case FingerGestureAlgoEnum.DefectFinding:
                        openness = FingerGestureOpenCloseProcessor.Evaluate2(hand.PositionProjective, depth);
                        break;
                    case FingerGestureAlgoEnum.ContourAreaRatio:
                        openness = FingerGestureOpenCloseProcessor.Evaluate(hand.PositionProjective, depth);
                        break;
                    default:
                        openness = 0.0;
                        break;
                }

                // For a newly seen hand the state comes only from the lower threshold. A NaN
                // openness fails the comparison, so the hand is reported as open.
                if (handInHistory == null)
                {
                    handInHistory = new List<KeyValuePair<double, FingerGesture>>();
                    if (openness < criteriaLower)
                    {
                        fingerGesture = new FingerGesture(hand, false, trackingRange);
                    }
                }
                else
                {
                    // The newest history entry, which is the gesture returned for this hand on the
                    // previous call.
                    var lastOne = handInHistory[0].Value;

                    // Smoothing is skipped when the previous openness was NaN, for example after a
                    // frame where the hand was unavailable.
                    if (!double.IsNaN(handInHistory[0].Key))
                    {
                        var diffO = Math.Abs(openness - handInHistory[0].Key);
                        // Worked example: previous openness 4 and new openness 6 give diffO 2 and
                        // oRatio 0.99 − 2/8 = 0.74, so openness = 4·0.74 + 6·0.26 = 4.52. A jump
                        // of 7.92 or more gives a ratio of 0, so the new value is used as is.
                        var oRatio = Math.Max(0, 0.99 - diffO / this.criteriaMove);
                        openness = handInHistory[0].Key * oRatio + openness * (1 - oRatio);

                        var distanceX = hand.PositionRealWorld.X - lastOne.PositionRealWorld.X;
                        var distanceY = hand.PositionRealWorld.Y - lastOne.PositionRealWorld.Y; 
                        
                        float diffP = (float)Math.Sqrt(distanceX * distanceX + distanceY * distanceY);
                        // Worked example: with a slider value of 0.05 the divisor is 50, so a move
                        // of 10 gives pRatio 0.999 − 0.2 = 0.799. A move of 49.95 or more uses the
                        // new position unchanged.
                        var pRatio = Math.Max(0, 0.999f - diffP / (1000 * (float)smoothingSlider.CurrentValue));
                        
                        // Only X and Y are blended; Z is taken from the current frame in both
                        // coordinate systems.
                        var newPRealWorld = new Vector3(lastOne.PositionRealWorld.X * pRatio + hand.PositionRealWorld.X * (1 - pRatio),
                                                        lastOne.PositionRealWorld.Y * pRatio + hand.PositionRealWorld.Y * (1 - pRatio),
                                                        hand.PositionRealWorld.Z);
                        var newPProjective = new Vector3(lastOne.PositionProjective.X * pRatio + hand.PositionProjective.X * (1 - pRatio),
                                                        lastOne.PositionProjective.Y * pRatio + hand.PositionProjective.Y * (1 - pRatio),
                                                        hand.PositionProjective.Z);
                        // From here on the smoothed joint is used for the steadiness check, the
                        // new gestures and raw-gesture matching.
                        hand = new Joint(hand.Id, newPProjective, newPRealWorld, hand.JointName);
                    }

                    // This is also true while the history holds fewer than SteadyFrameCount
                    // entries. In that case the previous open state is carried over with no
                    // action.
                    if (!IsSteady(hand, handInHistory))
                    {
                        fingerGesture = new FingerGesture(hand, lastOne.IsOpen, trackingRange);
                    }
                    else if (lastOne.IsAvailable && lastOne.IsOpen)
                    {
                        // Open to closed below the lower threshold is reported once as GrabUp.
                        if (openness < criteriaLower)
                        {
                            fingerGesture = new FingerGesture(hand, false, trackingRange);
                            fingerGesture.Action = FingerGesture.FingerGestureAction.GrabUp;
                        }
                        else
                        {
                            fingerGesture = new FingerGesture(hand, true, trackingRange);
                        }
                    }
                    else if (lastOne.IsAvailable && !lastOne.IsOpen)
                    {
                        // A closed hand stays closed until openness reaches the upper threshold.
                        if (openness < criteriaUpper)
                        {
                            fingerGesture = new FingerGesture(hand, false, trackingRange);
                        }
                        else 
                        {
                            // fingerGesture here is still the open one made at the top from the
                            // joint before smoothing, now marked GrabDown.
                            fingerGesture.Action = FingerGesture.FingerGestureAction.GrabDown;
                        }
                    }
                    else
                    {
                        // If the previous gesture was unavailable, its open state is copied
                        // without evaluating openness.
                        fingerGesture = new FingerGesture(hand, lastOne.IsOpen, trackingRange);
                    }
                }

            }
            else if (handInHistory == null)
            {
                // An unavailable hand keeps the default open gesture, and NaN is stored as its
                // openness.
                handInHistory = new List<KeyValuePair<double, FingerGesture>>();

            }

            // Reset on every call; if several raw gestures match, the last one in the array wins.
            fingerGesture.RawHandGestureName = RawHandGestureEnum.Unknown;
            if (rawHandGestures != null)
            {
                foreach (RawHandGesture rHandGesture in rawHandGestures)
                {
                    if (rHandGesture.Id == hand.Id && rHandGesture.JointName == hand.JointName)
                    {
                        fingerGesture.RawHandGestureName = rHandGesture.RawHandGestureName;
                    }
                }
            }

            handInHistory.Insert(0, new KeyValuePair<double, FingerGesture>(openness, fingerGesture));

            // Exactly one entry is inserted per call, so removing one entry keeps the list at 30
            // or fewer.
            if (handInHistory.Count > MaxHistory)
            {
                handInHistory.RemoveAt(handInHistory.Count - 1);
            }
            newHandsInHistory.Add(handInHistory);
            return fingerGesture;
        }
        /// <summary>
        /// Returns the first history whose newest entry has the same Id and JointName, or null.
        /// Empty or null lists never match.
        /// </summary>
        private List<KeyValuePair<double, FingerGesture>> FindHandHistory(Joint hand)
        {
            return handsInHistory.Find(h =>
            {
                if (h != null && h.Count > 0)
                {
                    var kv = h[0];
                    if (kv.Value.Id == hand.Id)
                    {
                        return (kv.Value.JointName == hand.JointName);
                    }
                }
                return false;
            });
        }
        /// <summary>
        /// Steady means the 3D projective distance between the two joints is strictly below
        /// criteriaMove.
        /// </summary>
        private bool IsSteady(Joint hand, Joint hLast)
        {
            var distanceX = hand.PositionProjective.X - hLast.PositionProjective.X;
            var distanceY = hand.PositionProjective.Y - hLast.PositionProjective.Y;
            var distanceZ = hand.PositionProjective.Z - hLast.PositionProjective.Z;
            var distance = Math.Sqrt(distanceX * distanceX + distanceY * distanceY + distanceZ * distanceZ);
            return (distance < criteriaMove);
        }
        /// <summary>
        /// Compares the current joint with the newest entry, then each consecutive pair among the
        /// first SteadyFrameCount entries; with a count of 2 that is only entries 0 and 1. A
        /// distance of exactly 8 still counts as steady here.
        /// </summary>
        private bool IsSteady(Joint hand, List<KeyValuePair<double, FingerGesture>> handInHistory)
        {
            if (handInHistory == null || handInHistory.Count < this.SteadyFrameCount)
                return false;

            var distanceX = hand.PositionProjective.X - handInHistory[0].Value.PositionProjective.X;
            var distanceY = hand.PositionProjective.Y - handInHistory[0].Value.PositionProjective.Y;
            var distanceZ = hand.PositionProjective.Z - handInHistory[0].Value.PositionProjective.Z;
            var distance = Math.Sqrt(distanceX * distanceX + distanceY * distanceY + distanceZ * distanceZ);
            if (distance > criteriaMove)
                return false;

            for (int i = 0; i < this.SteadyFrameCount - 1; i++)
            {
                distanceX = handInHistory[i].Value.PositionProjective.X - handInHistory[i + 1].Value.PositionProjective.X;
                distanceY = handInHistory[i].Value.PositionProjective.Y - handInHistory[i + 1].Value.PositionProjective.Y;
                distanceZ = handInHistory[i].Value.PositionProjective.Z - handInHistory[i + 1].Value.PositionProjective.Z;
                distance = Math.Sqrt(distanceX * distanceX + distanceY * distanceY + distanceZ * distanceZ);
                if (distance > criteriaMove)
                    return false;
            }
            return true;
        }
    }
}
