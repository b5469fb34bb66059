// Stand-in for OpenNI.net 1.x: the point and joint types the NI parts use, and a plain depth
// camera (Context) that plays the frames a program or test gives it and tracks hands on request.
using System;
using System.Collections.Generic;

namespace OpenNI
{
    public struct Point3D
    {
        public Point3D(float x, float y, float z) : this() { X = x; Y = y; Z = z; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public enum SkeletonJoint
    {
        Head = 1, Neck = 2, Torso = 3, Waist = 4,
        LeftCollar = 5, LeftShoulder = 6, LeftElbow = 7, LeftWrist = 8, LeftHand = 9, LeftFingertip = 10,
        RightCollar = 11, RightShoulder = 12, RightElbow = 13, RightWrist = 14, RightHand = 15, RightFingertip = 16,
        LeftHip = 17, LeftKnee = 18, LeftAnkle = 19, LeftFoot = 20,
        RightHip = 21, RightKnee = 22, RightAnkle = 23, RightFoot = 24
    }

    /// <summary>A joint in real-world millimetres and the tracker's confidence (0 = not tracked).</summary>
    public struct SkeletonJointPosition
    {
        public SkeletonJointPosition(Point3D position, float confidence) : this() { Position = position; Confidence = confidence; }
        public Point3D Position { get; set; }
        public float Confidence { get; set; }
    }

    /// <summary>One frame of every stream; a stream left null is not delivered by the camera.</summary>
    public class Frame : EventArgs
    {
        public short[] Depth;          // millimetres, row by row
        public byte[] Image;           // RGB888, row by row
        public short[] UsersMap;       // user label per pixel, 0 = background
        public Dictionary<int, Dictionary<SkeletonJoint, SkeletonJointPosition>> Skeletons = new Dictionary<int, Dictionary<SkeletonJoint, SkeletonJointPosition>>();
        public Dictionary<int, string> Poses = new Dictionary<int, string>();
        public Dictionary<int, Point3D> Hands = new Dictionary<int, Point3D>();   // where tracked hands moved
        public List<KeyValuePair<string, Point3D>> Gestures = new List<KeyValuePair<string, Point3D>>();
    }

    public class Context
    {
        private const double HorizontalFov = 1.0144686, VerticalFov = 0.7898090;
        private int nextHandId = 1;

        public Context(int xRes, int yRes)
        {
            XRes = xRes;
            YRes = yRes;
            TrackedHands = new Dictionary<int, Point3D>();
        }

        public int XRes { get; private set; }
        public int YRes { get; private set; }
        /// <summary>Number of the last frame played, counting from 1.</summary>
        public int FrameID { get; private set; }
        public Dictionary<int, Point3D> TrackedHands { get; private set; }

        public event EventHandler<Frame> NewFrame;

        public void Play(Frame frame)
        {
            lock (this)
            {
                FrameID++;
                foreach (KeyValuePair<int, Point3D> hand in frame.Hands)
                {
                    TrackedHands[hand.Key] = hand.Value;
                    nextHandId = Math.Max(nextHandId, hand.Key + 1);
                }
            }
            if (NewFrame != null) NewFrame(this, frame);
        }

        /// <summary>Starts tracking a hand at the given real-world point; returns its id.</summary>
        public int StartTracking(Point3D position)
        {
            lock (this)
            {
                TrackedHands[nextHandId] = position;
                return nextHandId++;
            }
        }

        public void StopTracking(int id)
        {
            lock (this) TrackedHands.Remove(id);
        }

        /// <summary>Pinhole projection with the camera's field of view; Z stays in millimetres.</summary>
        public Point3D ConvertRealWorldToProjective(Point3D p)
        {
            if (p.Z == 0) return new Point3D(0, 0, 0);
            double xz = 2 * Math.Tan(HorizontalFov / 2), yz = 2 * Math.Tan(VerticalFov / 2);
            return new Point3D((float)(XRes / 2.0 + p.X / (xz * p.Z) * XRes), (float)(YRes / 2.0 - p.Y / (yz * p.Z) * YRes), p.Z);
        }
    }
}
