using System;
using System.Collections.Generic;
using OpenNI;
using Privero.Components.Common.Gestures;
using Privero.Components.NIContext.Dataflow;

namespace Privero.Components.NIContext
{
    /// <summary>
    /// Size of a generator's maps in pixels.
    /// </summary>
    public class ImageSize
    {
        public ImageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    /// <summary>
    /// Wraps the OpenNI device: each frame it produces is handed, stamped with its frame number, to
    /// the producers and detectors that started grabbing that stream. A stream missing from a
    /// frame is handed on as a null result, so joins by timestamp still complete.
    /// </summary>
    public class NIContextHandler
    {
        /// <summary>
        /// A raw gesture belongs to the skeleton hand or tracked hand within this distance (mm).
        /// </summary>
        private const float HostRange = 100;

        private readonly Context context;
        private EventHandler<DepthDataFlowEventArgNI> depthHandlers;
        private EventHandler<ImageDataFlowEventArgNI> imageHandlers;
        private EventHandler<UsersDataFlowEventArgNI> usersHandlers;
        private EventHandler<HandsDataFlowEventArgNI> handsHandlers;
        private EventHandler<SkeletonDataFlowEventArgNI> skeletonHandlers;
        private EventHandler<RawGestureDataFlowEventArgNI> rawGestureHandlers;

        public NIContextHandler(Context context)
        {
            this.context = context;
            context.NewFrame += OnNewFrame;
        }

        public ImageSize DepthImageSize
        {
            get { return new ImageSize(context.XRes, context.YRes); }
        }

        /// <summary>
        /// File with the users' body sizes, for skeleton calibration.
        /// </summary>
        public string SkeletonCalibrationData { get; set; }

        internal void StartDepthImageGrabbing(EventHandler<DepthDataFlowEventArgNI> handler) { lock (this) depthHandlers += handler; }
        internal void StopDepthImageGrabbing(EventHandler<DepthDataFlowEventArgNI> handler) { lock (this) depthHandlers -= handler; }
        internal void StartImageGrabbing(EventHandler<ImageDataFlowEventArgNI> handler) { lock (this) imageHandlers += handler; }
        internal void StopImageGrabbing(EventHandler<ImageDataFlowEventArgNI> handler) { lock (this) imageHandlers -= handler; }
        internal void StartUsersMapGrabbing(EventHandler<UsersDataFlowEventArgNI> handler) { lock (this) usersHandlers += handler; }
        internal void StopUsersMapGrabbing(EventHandler<UsersDataFlowEventArgNI> handler) { lock (this) usersHandlers -= handler; }
        internal void StartHandsTracking(EventHandler<HandsDataFlowEventArgNI> handler) { lock (this) handsHandlers += handler; }
        internal void StopHandsTracking(EventHandler<HandsDataFlowEventArgNI> handler) { lock (this) handsHandlers -= handler; }
        internal void StartSkeletonTracking(EventHandler<SkeletonDataFlowEventArgNI> handler) { lock (this) skeletonHandlers += handler; }
        internal void StopSkeletonTracking(EventHandler<SkeletonDataFlowEventArgNI> handler) { lock (this) skeletonHandlers -= handler; }
        internal void StartRawGestureGenerating(EventHandler<RawGestureDataFlowEventArgNI> handler) { lock (this) rawGestureHandlers += handler; }
        internal void StopRawGestureGenerating(EventHandler<RawGestureDataFlowEventArgNI> handler) { lock (this) rawGestureHandlers -= handler; }

        /// <summary>
        /// Stops tracking the listed hands and starts tracking new hands at the given points.
        /// </summary>
        internal void OnTrackHandsFromSkeletonRequested(object sender, TrackHandsFromSkeletonEventArgNI e)
        {
            if (e.HandsToStopTracking != null)
                foreach (int id in e.HandsToStopTracking) context.StopTracking(id);
            if (e.Hands != null)
                foreach (Point3D p in e.Hands) context.StartTracking(p);
        }

        private PositionInfo Position(Point3D real)
        {
            Point3D proj = context.ConvertRealWorldToProjective(real);
            bool outOfCamera = proj.X < 0 || proj.X >= context.XRes || proj.Y < 0 || proj.Y >= context.YRes;
            return new PositionInfo(proj, real, outOfCamera);
        }

        private static float Distance(Point3D a, Point3D b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
        }

        private void OnNewFrame(object sender, Frame frame)
        {
            long ts = context.FrameID;
            int x = context.XRes, y = context.YRes;

            if (depthHandlers != null) depthHandlers(this, new DepthDataFlowEventArgNI(frame.Depth, x, y, ts));
            if (imageHandlers != null) imageHandlers(this, new ImageDataFlowEventArgNI(frame.Image, x, y, ts));
            if (usersHandlers != null) usersHandlers(this, new UsersDataFlowEventArgNI(frame.UsersMap, x, y, ts));

            if (skeletonHandlers != null)
            {
                var skeletons = new List<KeyValuePair<int, Dictionary<SkeletonJoint, PositionInfo>>>();
                foreach (KeyValuePair<int, Dictionary<SkeletonJoint, SkeletonJointPosition>> user in frame.Skeletons)
                {
                    var joints = new Dictionary<SkeletonJoint, PositionInfo>();
                    foreach (KeyValuePair<SkeletonJoint, SkeletonJointPosition> joint in user.Value)
                    {
                        PositionInfo position = Position(joint.Value.Position);
                        position.Confidence = joint.Value.Confidence;
                        joints[joint.Key] = position;
                    }
                    skeletons.Add(new KeyValuePair<int, Dictionary<SkeletonJoint, PositionInfo>>(user.Key, joints));
                }
                skeletonHandlers(this, new SkeletonDataFlowEventArgNI(skeletons, new Dictionary<int, string>(frame.Poses), ts));
            }

            Dictionary<int, Point3D> hands;
            lock (context) hands = new Dictionary<int, Point3D>(context.TrackedHands);

            if (handsHandlers != null)
            {
                var positions = new List<KeyValuePair<int, PositionInfo>>();
                foreach (KeyValuePair<int, Point3D> hand in hands)
                    positions.Add(new KeyValuePair<int, PositionInfo>(hand.Key, Position(hand.Value)));
                handsHandlers(this, new HandsDataFlowEventArgNI(positions, ts));
            }

            if (rawGestureHandlers != null)
            {
                var gestures = new List<RawGestureNI>();
                foreach (KeyValuePair<string, Point3D> gesture in frame.Gestures)
                {
                    RawHandGestureEnum name;
                    if (!Enum.TryParse(gesture.Key, out name)) name = RawHandGestureEnum.Unknown;
                    RawGestureNI raw = new RawGestureNI(context.ConvertRealWorldToProjective(gesture.Value), gesture.Value, name);

                    // The nearest skeleton hand and the nearest tracked hand within HostRange host it.
                    float best = HostRange;
                    foreach (KeyValuePair<int, Dictionary<SkeletonJoint, SkeletonJointPosition>> user in frame.Skeletons)
                        foreach (SkeletonJoint side in new[] { SkeletonJoint.LeftHand, SkeletonJoint.RightHand })
                            if (user.Value.ContainsKey(side) && user.Value[side].Confidence > 0 && Distance(user.Value[side].Position, gesture.Value) < best)
                            {
                                best = Distance(user.Value[side].Position, gesture.Value);
                                raw.HostSkeletonJoint = new KeyValuePair<int, SkeletonJoint>(user.Key, side);
                            }
                    best = HostRange;
                    foreach (KeyValuePair<int, Point3D> hand in hands)
                        if (Distance(hand.Value, gesture.Value) < best)
                        {
                            best = Distance(hand.Value, gesture.Value);
                            raw.HostHandJoint = hand.Key;
                        }
                    gestures.Add(raw);
                }
                rawGestureHandlers(this, new RawGestureDataFlowEventArgNI(gestures.ToArray(), ts));
            }
        }
    }
}
