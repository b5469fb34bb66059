/*
 * Tracks one user's skeleton over successive frames and reports three gestures through
 * parameterless callbacks: a raised hand swung across its elbow, an embrace pose with a short
 * hold-over, and a repeated side-to-side hello wave. Wave and embrace state lives in fields
 * updated in place by each Check call, so results depend on one call per frame in timestamp order.
 * Each hand has a HelloWaveStory that keeps recent turning points of the hand's real-world X and
 * fires when the latest swings match in length and duration. Clear resets wave and embrace state
 * but not the hello-wave histories.
 */
using System;
using System.Collections.Generic;
using Privero.Components.Common;

namespace Privero.Components.GestureDetectors.Body
{
    class GestureAnalyzer
    {
        GestureStatus waveLeftHandStatus;
        GestureStatus lastWaveLeftHandStatus;
        WaveDirection leftHandWaveDirection;

        GestureStatus waveRightHandStatus;
        GestureStatus lastWaveRightHandStatus;
        WaveDirection rightHandWaveDirection;

        GestureStatus embraceStatus;
        GestureStatus lastEmbraceStatus;
        private readonly int EmbraceStatusCountDownMax = 10;
        int embraceStatusCountDown;

        private readonly int ZombieArmsCountDownMax = 60;
        int zombieArmsCountDown;

        public int Id { get; private set; }

        /// <summary>
        /// The caller sets this before each Check call. HelloWaveStory uses it as its time axis,
        /// and the detector compares it to find absent users.
        /// </summary>
        public long TimeStamp { get; set; }

        HelloWaveStory helloWaveStoryRightHand;
        HelloWaveStory helloWaveStoryLeftHand;

        public GestureAnalyzer(int id)
        {
            Id = id;
            this.Clear();
            helloWaveStoryRightHand = new HelloWaveStory();
            helloWaveStoryLeftHand = new HelloWaveStory();
        }

        public void CheckHelloWave(GestureDelegate helloWaveRight, GestureDelegate helloWaveLeft, Skeleton skeleton)
        {
            // Only the real-world X of each hand is tracked, so the hello wave is a horizontal
            // motion, and each hand fires only its own callback.
            helloWaveStoryRightHand.UpdateInflectionPoints(TimeStamp, skeleton.Joints[JointNameEnum.HandRight].PositionRealWorld.X, helloWaveRight);
            helloWaveStoryLeftHand.UpdateInflectionPoints(TimeStamp, skeleton.Joints[JointNameEnum.HandLeft].PositionRealWorld.X, helloWaveLeft);
        }

        public void CheckGestureWave(GestureDelegate processWaveLeft, GestureDelegate processWaveRight, Skeleton skeleton)
        {
            // With both hands above the neck, neither hand's wave state changes for this frame.
            if (this.IsBothHandsAboveNeck(skeleton))
                return;

            this.CheckGestureWaveForSingleHand(processWaveLeft, processWaveRight, skeleton, skeleton.Joints[JointNameEnum.HandLeft], skeleton.Joints[JointNameEnum.ElbowLeft], ref waveLeftHandStatus, ref lastWaveLeftHandStatus, ref leftHandWaveDirection);
            this.CheckGestureWaveForSingleHand(processWaveLeft, processWaveRight, skeleton, skeleton.Joints[JointNameEnum.HandRight], skeleton.Joints[JointNameEnum.ElbowRight], ref waveRightHandStatus, ref lastWaveRightHandStatus, ref rightHandWaveDirection);            
        }

        private void CheckGestureWaveForSingleHand(GestureDelegate processWaveLeft, GestureDelegate processWaveRight, Skeleton skeleton, Joint hand, Joint elbow, ref GestureStatus status, ref GestureStatus lastStatus, ref WaveDirection direction)
        {
            Joint head = skeleton.Joints[JointNameEnum.Head];
            Joint neck = skeleton.Joints[JointNameEnum.Neck];

            // Missing joints set the status to Unknown but return before the final update, so
            // direction and lastStatus keep their values.
            if (!hand.IsAvailable || !head.IsAvailable || !neck.IsAvailable)
            {
                status = GestureStatus.Unknown;
                return;
            }

            // Head is known to be available at this point, so the test means the hand has a
            // smaller projective Y than the head or the neck.
            if (head.IsAvailable && hand.PositionProjective.Y < head.PositionProjective.Y || hand.PositionProjective.Y < neck.PositionProjective.Y)
            {
                // Direction comes from the side of the elbow the hand starts on and holds until
                // the hand drops. Callbacks are chosen by crossing direction, not by hand: a
                // Clockwise hand of either side fires processWaveRight. Example: with elbow X 120,
                // hand X 100 sets Clockwise; X 110 gives NotTrigged; X 130 gives Trigged after
                // NotTrigged and fires once; X 135 stays Trigged without firing.
                if (direction == WaveDirection.Unknown)
                    direction = hand.PositionProjective.X <= elbow.PositionProjective.X ? WaveDirection.Clockwise : WaveDirection.CounterClockwise;
                else if (direction == WaveDirection.Clockwise)
                {
                    if (hand.PositionProjective.X <= elbow.PositionProjective.X)
                        status = GestureStatus.NotTrigged;
                    else
                    {
                        status = GestureStatus.Trigged;
                        if (lastStatus == GestureStatus.NotTrigged)
                            processWaveRight();
                    }
                }
                else if (direction == WaveDirection.CounterClockwise)
                {
                    if (hand.PositionProjective.X >= elbow.PositionProjective.X)
                        status = GestureStatus.NotTrigged;
                    else
                    {
                        status = GestureStatus.Trigged;
                        if (lastStatus == GestureStatus.NotTrigged)
                            processWaveLeft();
                    }
                }
                else
                    direction = WaveDirection.Unknown;
            }

            else
            {
                // Lowering the hand discards the direction, so the next raise chooses it afresh.
                direction = WaveDirection.Unknown;
                status = GestureStatus.Unknown;
            }

            lastStatus = status;
        }

        bool IsBothHandsAboveNeck(Skeleton skeleton)
        {
            Joint leftHand = skeleton.Joints[JointNameEnum.HandLeft];
            Joint rightHand = skeleton.Joints[JointNameEnum.HandRight];
            Joint neck = skeleton.Joints[JointNameEnum.Neck];

            if (leftHand.IsAvailable && rightHand.IsAvailable && neck.IsAvailable && leftHand.PositionProjective.Y < neck.PositionProjective.Y && rightHand.PositionProjective.Y < neck.PositionProjective.Y)
                return true;

            return false;
        }

        public void CheckGesutreEmbrace(GestureDelegate processEmbrace, Skeleton skeleton)
        {
            Joint leftHand = skeleton.Joints[JointNameEnum.HandLeft];
            Joint leftShoulder = skeleton.Joints[JointNameEnum.ShoulderLeft];
            Joint rightHand = skeleton.Joints[JointNameEnum.HandRight];
            Joint rightShoulder = skeleton.Joints[JointNameEnum.ShoulderRight];
            Joint spine = skeleton.Joints[JointNameEnum.Spine];
            Joint head = skeleton.Joints[JointNameEnum.Head];
            Joint neck = skeleton.Joints[JointNameEnum.Neck];

            // Without a head or neck height, or without the spine, the pose can't be judged. The
            // countdown is left untouched, so a hold-over in progress resumes once the body is
            // seen again.
            if ((!head.IsAvailable && !neck.IsAvailable) || !spine.IsAvailable)
            {
                embraceStatus = GestureStatus.Unknown;
                lastEmbraceStatus = GestureStatus.Unknown;
                return;
            }

            float topY = head.IsAvailable? head.PositionRealWorld.Y : neck.PositionRealWorld.Y;
            // Both hands must lie strictly between 20 units above the spine's real-world Y and the
            // head's Y, or the neck's Y when the head is missing.
            float bottomY = spine.PositionRealWorld.Y + 20;

            if (leftHand.IsAvailable && rightHand.IsAvailable && spine.IsAvailable)
            {
                // The pose also needs the left hand on the greater-X side of the spine and the
                // right hand on the smaller-X side. Both hands must have a smaller Z than the
                // spine, by less than 320.
                if (leftHand.PositionRealWorld.Y < topY && leftHand.PositionRealWorld.Y > bottomY && rightHand.PositionRealWorld.Y < topY && rightHand.PositionRealWorld.Y > bottomY && leftHand.PositionRealWorld.X > spine.PositionRealWorld.X && rightHand.PositionRealWorld.X < spine.PositionRealWorld.X && spine.PositionRealWorld.Z - leftHand.PositionRealWorld.Z < 320 && spine.PositionRealWorld.Z - rightHand.PositionRealWorld.Z < 320 && spine.PositionRealWorld.Z > leftHand.PositionRealWorld.Z && spine.PositionRealWorld.Z > rightHand.PositionRealWorld.Z)
                    embraceStatus = GestureStatus.Trigged;
                else
                    embraceStatus = GestureStatus.NotTrigged;
            }
            else
                embraceStatus = lastEmbraceStatus;

            // This is recorded before the hold-over below, so the hold-over never feeds back into
            // the raw status and can't extend itself.
            lastEmbraceStatus = embraceStatus;

            if (embraceStatus == GestureStatus.Trigged)
            {
                embraceStatusCountDown = EmbraceStatusCountDownMax;
                processEmbrace();
            }
            else if (--embraceStatusCountDown > 0)
            {
                embraceStatus = GestureStatus.Trigged;
                processEmbrace();
            }
        }

        class HelloWaveStory
        {
            /// <summary>
            /// The list is newest first: index 0 is the latest turning point.
            /// </summary>
            public List<InflectionPoint> InflectionPoints { get; private set; }
            KeyValuePair<long, double> lastPoint;
            KeyValuePair<long, double> preLastPoint;

            public double MinDist = 60;
            public int MaxSpan = 20;
            public int MaxHistory = 20;

            public HelloWaveStory()
            {
                this.InflectionPoints = new List<InflectionPoint>();
                lastPoint = new KeyValuePair<long, double>(-1, 0);
                preLastPoint = new KeyValuePair<long, double>(-1, 0);
            }

            public void UpdateInflectionPoints(long timeStamp, float pointf, GestureDelegate helloWave)
            {
                // A gap of more than three ticks since the last sample restarts the history. Both
                // stored samples then share one timestamp, so the next call skips the
                // turning-point test and detection resumes one sample later.
                if (lastPoint.Key < timeStamp - 3)
                {
                    lastPoint = new KeyValuePair<long, double>(timeStamp, pointf);
                    preLastPoint = lastPoint;
                    this.InflectionPoints.Clear();
                    return;
                }

                // A turning point is judged only across three samples with consecutive timestamps.
                // The middle sample, lastPoint, counts when it is a strict peak or trough.
                if (preLastPoint.Key + 1 == lastPoint.Key)
                {
                    if (preLastPoint.Value < lastPoint.Value && lastPoint.Value > pointf || preLastPoint.Value > lastPoint.Value && lastPoint.Value < pointf)
                    {
                        if (InflectionPoints.Count > 0)
                        {
                            InflectionPoint lastInflectionPoint = InflectionPoints[0];
                            // Dist is the absolute change from the newest stored point, and Span
                            // is the number of ticks between them. Example: a peak at X 250, tick
                            // 40, after a point at X 150, tick 30, gives Dist 100 and Span 10; it
                            // is usable because 100 >= 60 and 10 <= 20.
                            InflectionPoint inflectionPoint = new InflectionPoint { Point = lastPoint.Value, TimeStamp = lastPoint.Key, Dist = lastPoint.Value > lastInflectionPoint.Point ? lastPoint.Value - lastInflectionPoint.Point : lastInflectionPoint.Point - lastPoint.Value, Span = lastPoint.Key - lastInflectionPoint.TimeStamp, IsValueable = true };

                            if (Math.Abs(inflectionPoint.Dist) < MinDist || inflectionPoint.Span > MaxSpan)
                                inflectionPoint.IsValueable = false;

                            InflectionPoints.Insert(0, inflectionPoint);

                            if (InflectionPoints.Count > MaxHistory)
                                this.InflectionPoints.RemoveAt(MaxHistory);
                        }
                        else // inflection point
                        {
                            // The first entry only seeds the list and is unusable. It records the
                            // current sample rather than the turning point itself.
                            InflectionPoint inflectionPoint = new InflectionPoint { Point = pointf, TimeStamp = timeStamp, Dist = 0, Span = 0, IsValueable = false };
                            this.InflectionPoints.Insert(0, inflectionPoint);
                        }
                    }
                }

                // This check runs on every frame, so the wave can fire mid-swing, before the next
                // turning point is recorded.
                if (CheckWave(timeStamp, pointf))
                {
                    // Only the newest point is kept, and it is marked unusable, so at least four
                    // more turning points are needed before the next wave can fire.
                    InflectionPoint inflectionPoint = InflectionPoints[0];
                    this.InflectionPoints.Clear();
                    inflectionPoint.IsValueable = false;
                    InflectionPoints.Add(inflectionPoint);
                    helloWave();
                }

                this.preLastPoint = lastPoint;
                lastPoint = new KeyValuePair<long, double>(timeStamp, pointf);
            }

            private bool CheckWave(long timeStamp, float pointf)
            {
                // This needs at least five entries with the newest three usable. The swing in
                // progress (current sample against the newest point) and those three swings must
                // each fall within bounds around their mean span and mean distance.
                if (InflectionPoints.Count > 4 && InflectionPoints[0].IsValueable && InflectionPoints[1].IsValueable && InflectionPoints[2].IsValueable)
                {
                    long lastSpan = timeStamp - this.InflectionPoints[0].TimeStamp;
                    // lastDist is signed, so only its magnitude is compared and enters the mean.
                    double lastDist = pointf - this.InflectionPoints[0].Point;

                    double meanSpan = (lastSpan + this.InflectionPoints[0].Span + this.InflectionPoints[1].Span + this.InflectionPoints[2].Span) / 4.0;
                    double meanDist = (Math.Abs(lastDist) + this.InflectionPoints[0].Dist + this.InflectionPoints[1].Dist + this.InflectionPoints[2].Dist) / 4.0;

                    // Example: spans 10, 10, 10 and an in-progress 14 give mean 11 and bounds
                    // floor(9.9)=9 to ceil(12.1)=13, so the 14-tick swing fails. Distances must
                    // lie within 0.8 to 1.25 times their mean.
                    double minSpan = Math.Floor(0.9 * meanSpan);
                    double maxSpan = Math.Ceiling(1.1 * meanSpan);
                    double minDist = 0.8 * meanDist;
                    double maxDist = 1.25 * meanDist;

                    if (lastSpan <= maxSpan && lastSpan >= minSpan && Math.Abs(lastDist) <= maxDist && Math.Abs(lastDist) >= minDist)
                    {
                        bool result = true;
                        for (int i = 0; i < 3; i++)
                        {
                            if (this.InflectionPoints[i].Span > maxSpan || this.InflectionPoints[i].Span < minSpan || this.InflectionPoints[i].Dist > maxDist || this.InflectionPoints[i].Dist < minDist)
                            {
                                result = false;
                            }
                        }
                        if (result)
                            return true;
                    }
                }

                return false;
            }
        }

        class InflectionPoint
        {
            public double Point { get; set; }
            public long TimeStamp { get; set; }
            public double Dist { get; set; }
            public long Span { get; set; }
            public bool IsValueable { get; set; }
        }

        /// <summary>
        /// Each arm's hand and elbow must both have a smaller projective Y than the head, and the
        /// head and neck must be available; any missing joint gives false.
        /// </summary>
        public bool IsBothArmsRaised(Skeleton skeleton)
        {
            if (this.CheckLeftArmRaised(skeleton) && this.CheckRightArmRaised(skeleton))
                return true;

            return false;
        }

        bool CheckLeftArmRaised(Skeleton skeleton)
        {
            Joint head = skeleton.Joints[JointNameEnum.Head];
            Joint leftHand = skeleton.Joints[JointNameEnum.HandLeft];
            Joint leftElbow = skeleton.Joints[JointNameEnum.ElbowLeft];
            Joint neck = skeleton.Joints[JointNameEnum.Neck];

            if (head.IsAvailable && neck.IsAvailable)
            {
                if (leftHand.IsAvailable && leftHand.PositionProjective.Y < head.PositionProjective.Y && leftElbow.IsAvailable && leftElbow.PositionProjective.Y < head.PositionProjective.Y)
                    return true;
                else
                    return false;
            }

            return false;
        }

        bool CheckRightArmRaised(Skeleton skeleton)
        {
            Joint head = skeleton.Joints[JointNameEnum.Head];
            Joint rightHand = skeleton.Joints[JointNameEnum.HandRight];
            Joint rightElbow = skeleton.Joints[JointNameEnum.ElbowRight];
            Joint neck = skeleton.Joints[JointNameEnum.Neck];

            if (head.IsAvailable && neck.IsAvailable)
            {
                if (rightHand.IsAvailable && rightHand.PositionProjective.Y < head.PositionProjective.Y && rightElbow.IsAvailable && rightElbow.PositionProjective.Y < head.PositionProjective.Y)
                    return true;
                else
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Directions return to Unknown, so the next raised-hand frame chooses direction afresh.
        /// The embrace countdown is zeroed, which ends any hold-over.
        /// </summary>
        public void Clear()
        {
            this.waveLeftHandStatus = GestureStatus.Unknown;
            this.lastWaveLeftHandStatus = GestureStatus.Unknown;
            this.waveRightHandStatus = GestureStatus.Unknown;
            this.lastWaveRightHandStatus = GestureStatus.Unknown;
            this.embraceStatus = GestureStatus.Unknown;
            this.lastEmbraceStatus = GestureStatus.Unknown;
            this.leftHandWaveDirection = WaveDirection.Unknown;
            this.rightHandWaveDirection = WaveDirection.Unknown;
            this.embraceStatusCountDown = 0;
            this.zombieArmsCountDown = ZombieArmsCountDownMax;
        }

        enum GestureStatus { NotTrigged, Trigged, Unknown }

        enum WaveDirection { Clockwise, CounterClockwise, Unknown };

        enum HandStatus { HandRaised, HandNotRaised, Unknown }

        public delegate void GestureDelegate();
    }
}
