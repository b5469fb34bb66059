/*
 * Tracks each hand across frames and classifies it as open or closed from a score computed on the
 * depth image around the hand, marking press and release actions on transitions. handsInHistory
 * keeps one newest-first list of (score, gesture) pairs per hand. ProcessGestures rebuilds that
 * collection on every call from the hands of the skeletons given, so a skeleton missing from a
 * frame loses its history. For each hand, ProcessGestureOfSingleHand finds its list by Id and
 * joint name, blends the score and X/Y position with the previous entry, and changes state through
 * two thresholds only when the hand is steady. It then prepends the new entry.
 */
using System;
using System.Collections.Generic;

using Privero.Components.Common;
using Privero.Components.Common.Gestures;
using Privero.Components.Common.Configurables;

namespace Privero.Components.GestureDetectors.Finger {
    internal class FingerGestureTracker {
        /// <summary>
        /// Caps each hand's list; the oldest entry is dropped once the count passes 90.
        /// </summary>
        private readonly int MaxHistory = 90;
        /// <summary>
        /// Index 0 of each inner list is the previous frame's entry for that hand.
        /// </summary>
        private List<List<KeyValuePair<double, FingerGesture>>> handsInHistory;

        /// <summary>
        /// These two values form a hysteresis band. An open hand closes when its score drops below
        /// 3.6; a closed hand stays closed until its score reaches 5.4. Scores in between keep the
        /// current state.
        /// </summary>
        private double criteriaLower = 3.6;
        private double criteriaUpper = 5.4;
        /// <summary>
        /// The largest distance, in projective units, between consecutive positions that still
        /// counts as steady.
        /// </summary>
        private double criteriaMove = 10;
        /// <summary>
        /// A hand needs at least this many history entries to be steady. A newly seen hand
        /// therefore cannot change state until its third frame.
        /// </summary>
        private int SteadyFrameCount = 2;

        internal FingerGestureAlgoEnum fingerGestureAlgo;
        internal float trackingRange = 1500;
        internal SliderRange smoothingSlider = new SliderRange(0, 1, 0.05f, 0.05f);
        /// <summary>
        /// Used as the second argument to SetRelativeRange, alongside the shoulder depth.
        /// </summary>
        internal float threadToBody = 150;

        internal FingerGestureTracker() {
            this.handsInHistory = new List<List<KeyValuePair<double, FingerGesture>>>();
        }

        /// <summary>
        /// Returns two gestures per skeleton, left hand then right hand, in skeleton order. An
        /// empty skeleton array yields an empty result and clears all history.
        /// </summary>
        internal FingerGesture[] ProcessGestures(Skeleton[] skeletons, Emgu.CV.Image<Emgu.CV.Structure.Gray, UInt16> depth, RawHandGesture[] rawHandGestures) {
            var currentHands = new List<FingerGesture>();

            var newHandsInHistory = new List<List<KeyValuePair<double, FingerGesture>>>();
            foreach (var skeleton in skeletons) {
                Vector3 shoulderCenter;
                // Falls back from shoulder center to neck to head. If none is available, the
                // gestures are returned without a relative range.
                if (skeleton.Joints[JointNameEnum.ShoulderCenter].IsAvailable) shoulderCenter = skeleton.Joints[JointNameEnum.ShoulderCenter].PositionRealWorld;
                else if (skeleton.Joints[JointNameEnum.Neck].IsAvailable) shoulderCenter = skeleton.Joints[JointNameEnum.Neck].PositionRealWorld;
                else if (skeleton.Joints[JointNameEnum.Head].IsAvailable) shoulderCenter = skeleton.Joints[JointNameEnum.Head].PositionRealWorld;
                else shoulderCenter = null;

                Joint hand = skeleton.Joints[JointNameEnum.HandLeft];
                FingerGesture gesture = ProcessGestureOfSingleHand(hand, depth, newHandsInHistory, rawHandGestures);
                if (shoulderCenter != null) gesture.SetRelativeRange(shoulderCenter.Z, threadToBody);
                currentHands.Add(gesture);

                hand = skeleton.Joints[JointNameEnum.HandRight];
                gesture = ProcessGestureOfSingleHand(hand, depth, newHandsInHistory, rawHandGestures);
                if (shoulderCenter != null) gesture.SetRelativeRange(shoulderCenter.Z, threadToBody);
                currentHands.Add(gesture);
            }

            // This swap is what drops the history of hands that did not appear in this frame.
            this.handsInHistory = newHandsInHistory;

            return currentHands.ToArray();
        }

        private FingerGesture ProcessGestureOfSingleHand(Joint hand, Emgu.CV.Image<Emgu.CV.Structure.Gray, UInt16> depth, List<List<KeyValuePair<double, FingerGesture>>> newHandsInHistory, RawHandGesture[] rawHandGestures) {
            // This open gesture at the raw joint is the result when the hand is unavailable. In
            // the Mouse_Up branch it is also the result, with the action set on it.
            FingerGesture fingerGesture = new FingerGesture(hand, true, trackingRange);

            // The lookup happens before the availability check, so an unavailable hand still
            // carries its history forward.
            var handInHistory = FindHandHistory(hand);
            // An unavailable hand stores NaN. The next frame sees NaN at index 0 and skips
            // blending for that frame.
            double processdResult = double.NaN;
            if (hand.IsAvailable) {
                switch (fingerGestureAlgo) {
                case FingerGestureAlgoEnum.DefectFinding:
                    processdResult = FingerGestureOpenCloseProcessor.Evaluate2(hand.PositionProjective, depth);
                    break;
                case FingerGestureAlgoEnum.ContourAreaRatio:
                    processdResult = FingerGestureOpenCloseProcessor.Evaluate(hand.PositionProjective, depth);
                    break;
                // A value of 0 is below criteriaLower, so any other algorithm value makes a
                // first-seen hand closed.
                default:
                    processdResult = 0;
                    break;
                }

                // On first sighting there is no blending and no steadiness check; the raw score
                // alone picks open or closed.
                if (handInHistory == null) {
                    handInHistory = new List<KeyValuePair<double, FingerGesture>>();
                    if (processdResult < criteriaLower) {
                        fingerGesture = new FingerGesture(hand, false, trackingRange);
                    }
                }
                else {
                    var hLast = handInHistory[0];

                    FingerGesture fingerGestureLast = hLast.Value;
                    if (!double.IsNaN(handInHistory[0].Key)) {
                        var currentDistance = System.Math.Abs(processdResult - handInHistory[0].Key);
                        // The closer the new score is to the old one, the more the old one is
                        // kept. For example, old 4.0 and new 6.0 give a weight of 0.749 and a
                        // blended score of 4.502. A jump of about 8 or more takes the new score
                        // unchanged.
                        var handDelta = System.Math.Max(0, 0.999 - (currentDistance / 8));
                        processdResult = (handInHistory[0].Key * handDelta) + (processdResult * (1 - handDelta));
                        var handXDelta = hand.PositionRealWorld.X - fingerGestureLast.PositionRealWorld.X;
                        var handYDelta = hand.PositionRealWorld.Y - fingerGestureLast.PositionRealWorld.Y;
                        var distance = (float)System.Math.Sqrt(handXDelta * handXDelta + handYDelta * handYDelta);
                        // The same weight is applied to the real-world and projective X and Y. Z
                        // is always taken unsmoothed. A move of 1000 times the slider value or
                        // more disables smoothing.
                        var positionDelta = System.Math.Max(0f, 0.999f - (distance / (1000 * (float)smoothingSlider.CurrentValue)));
                        var handPosition = new Vector3(fingerGestureLast.PositionRealWorld.X * positionDelta + hand.PositionRealWorld.X * (1 - positionDelta), fingerGestureLast.PositionRealWorld.Y * positionDelta + hand.PositionRealWorld.Y * (1 - positionDelta),
                            hand.PositionRealWorld.Z);
                        var handPositionProjective = new Vector3(fingerGestureLast.PositionProjective.X * positionDelta + hand.PositionProjective.X * (1 - positionDelta), fingerGestureLast.PositionProjective.Y * positionDelta + hand.PositionProjective.Y * (1 - positionDelta),
                            hand.PositionProjective.Z);
                        // From here on, the steadiness check, the raw-gesture match and the stored
                        // entry all use the smoothed joint.
                        hand = new Joint(hand.Id, handPositionProjective, handPosition, hand.JointName);
                    }

                    // While the hand is moving, the previous open flag is carried over with no
                    // action, so presses and releases only occur on a steady hand.
                    if (!IsSteady(hand, handInHistory))
                        fingerGesture = new FingerGesture(hand, fingerGestureLast.IsOpen, trackingRange);
                    else if (fingerGestureLast.IsAvailable && fingerGestureLast.IsOpen) {
                        // Mouse_Down is set only on the frame where an open hand first closes.
                        if (processdResult < criteriaLower) {
                            fingerGesture = new FingerGesture(hand, false, trackingRange);
                            fingerGesture.Action = FingerGesture.FingerGestureAction.Mouse_Down;
                        }
                        else fingerGesture = new FingerGesture(hand, true, trackingRange);
                    }
                    else if (fingerGestureLast.IsAvailable && !fingerGestureLast.IsOpen) {
                        // A closed hand that stays below the upper threshold remains closed with
                        // no action.
                        if (processdResult < criteriaUpper) {
                            fingerGesture = new FingerGesture(hand, false, trackingRange);
                        }
                        else fingerGesture.Action = FingerGesture.FingerGestureAction.Mouse_Up;
                    }
                    else fingerGesture = new FingerGesture(hand, fingerGestureLast.IsOpen, trackingRange);
                }
            }
            else {
                if (handInHistory == null)
                    handInHistory = new List<KeyValuePair<double, FingerGesture>>();
            }

            // Reset to Idle, then overwritten by any raw gesture with the same Id and joint name.
            // If several match, the last one wins.
            fingerGesture.RawHandGestureName = RawHandGestureEnum.Idle;
            if (rawHandGestures != null) {
                foreach (var rawHand in rawHandGestures) {
                    if (rawHand.Id == hand.Id &&
                        rawHand.JointName == hand.JointName) {
                        fingerGesture.RawHandGestureName = rawHand.RawHandGestureName;
                    }
                }
            }

            // The newest entry goes to the front, so index 0 is always the latest frame.
            handInHistory.Insert(0, new KeyValuePair<double, FingerGesture>(processdResult, fingerGesture));
            if (handInHistory.Count > MaxHistory)
                handInHistory.RemoveAt(handInHistory.Count - 1);
            // Every processed hand, available or not, gets its list added to the new history.
            newHandsInHistory.Add(handInHistory);

            return fingerGesture;
        }

        /// <summary>
        /// Matches on the newest entry's Id and joint name and returns the first such list, or null
        /// when none matches.
        /// </summary>
        private List<KeyValuePair<double, FingerGesture>> FindHandHistory(Joint hand) {
            return handsInHistory.Find((h) => {
                if (h != null && h.Count > 0) {
                    var last = h[0];
                    return last.Value.Id == hand.Id && last.Value.JointName == hand.JointName;
                }
                return false;
            });
        }

        /// <summary>
        /// Steady only when the 3D projective distance is strictly below criteriaMove.
        /// </summary>
        private bool IsSteady(Joint hand, Joint hLast) {
            var deltaX = hand.PositionProjective.X - hLast.PositionProjective.X;
            var deltaY = hand.PositionProjective.Y - hLast.PositionProjective.Y;
            var deltaZ = hand.PositionProjective.Z - hLast.PositionProjective.Z;
            var delta = System.Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY) + (deltaZ * deltaZ));
            if (delta < criteriaMove) return true;
            else return false;
        }

        /// <summary>
        /// Compares the current position against the newest entry, then each consecutive pair among
        /// the first SteadyFrameCount entries. With the default of 2, that is entries 0 and 1. A
        /// distance of exactly 10 still counts as steady, because only values above criteriaMove
        /// fail.
        /// </summary>
        private bool IsSteady(Joint hand, List<KeyValuePair<double, FingerGesture>> handInHistory) {
            if (handInHistory == null || handInHistory.Count < SteadyFrameCount) return false;
            var deltaX = hand.PositionProjective.X - handInHistory[0].Value.PositionProjective.X;
            var deltaY = hand.PositionProjective.Y - handInHistory[0].Value.PositionProjective.Y;
            var deltaZ = hand.PositionProjective.Z - handInHistory[0].Value.PositionProjective.Z;
            var delta = System.Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY) + (deltaZ * deltaZ));
            if (delta > criteriaMove) return false;

            for (int n = 0; n < SteadyFrameCount - 1; n++) {
                deltaX = handInHistory[n].Value.PositionProjective.X - handInHistory[n + 1].Value.PositionProjective.X;
                deltaY = handInHistory[n].Value.PositionProjective.Y - handInHistory[n + 1].Value.PositionProjective.Y;
                deltaZ = handInHistory[n].Value.PositionProjective.Z - handInHistory[n + 1].Value.PositionProjective.Z;
                delta = System.Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY) + (deltaZ * deltaZ));
                if (delta > criteriaMove) return false;
            }

            return true;
        }
    }
}
