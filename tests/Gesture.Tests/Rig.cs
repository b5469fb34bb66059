using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OpenNI;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Detectors;
using Privero.Components.NIContext;

namespace Gesture.Tests
{
    /// <summary>The stand-in camera, its NIContextHandler and the detectors built on them (stopped at the end).</summary>
    class Rig : IDisposable
    {
        public readonly Context Camera;
        public readonly NIContextHandler Ctx;
        private readonly List<AbstractDetectorAndProducer> parts = new List<AbstractDetectorAndProducer>();

        public Rig(int xRes = 160, int yRes = 120)
        {
            Camera = new Context(xRes, yRes);
            Ctx = new NIContextHandler(Camera);
        }

        public T Add<T>(T part) where T : AbstractDetectorAndProducer { parts.Add(part); return part; }

        public long Play(Frame frame) { Camera.Play(frame); return Camera.FrameID; }

        public void Dispose()
        {
            foreach (AbstractDetectorAndProducer p in parts)
                if (p is HandsDetectorNI) ((HandsDetectorNI)p).Stop(Ctx); else p.Stop();
        }

        /// <summary>A standing user (real-world mm) with hands where given, else hanging down.</summary>
        public static Dictionary<SkeletonJoint, SkeletonJointPosition> Body(float x = 0, float z = 2000, Point3D? left = null, Point3D? right = null)
        {
            var j = new Dictionary<SkeletonJoint, SkeletonJointPosition>();
            Action<SkeletonJoint, float, float, float> set = (n, px, py, pz) => j[n] = new SkeletonJointPosition(new Point3D(px, py, pz), 1);
            set(SkeletonJoint.Head, x, 400, z);
            set(SkeletonJoint.Neck, x, 250, z);
            set(SkeletonJoint.Torso, x, 0, z);
            set(SkeletonJoint.LeftShoulder, x - 175, 250, z);
            set(SkeletonJoint.RightShoulder, x + 175, 250, z);
            set(SkeletonJoint.LeftElbow, x - 250, 0, z);
            set(SkeletonJoint.RightElbow, x + 250, 0, z);
            j[SkeletonJoint.LeftHand] = new SkeletonJointPosition(left ?? new Point3D(x - 250, -250, z), 1);
            j[SkeletonJoint.RightHand] = new SkeletonJointPosition(right ?? new Point3D(x + 250, -250, z), 1);
            return j;
        }

        public static Frame Of(params Dictionary<SkeletonJoint, SkeletonJointPosition>[] users)
        {
            Frame f = new Frame();
            for (int i = 0; i < users.Length; i++) f.Skeletons[i + 1] = users[i];
            return f;
        }
    }

    /// <summary>Collects the events of one stage; At waits for the event of a frame.</summary>
    class Probe<T> where T : DataFlowEventArg
    {
        private readonly List<T> events = new List<T>();

        public void On(object sender, T e)
        {
            lock (events) { events.Add(e); Monitor.PulseAll(events); }
        }

        public T At(long timeStamp)
        {
            lock (events)
            {
                DateTime until = DateTime.UtcNow.AddSeconds(10);
                while (!events.Any(e => e.TimeStamp == timeStamp) && DateTime.UtcNow < until) Monitor.Wait(events, 50);
                return events.FirstOrDefault(e => e.TimeStamp == timeStamp);
            }
        }

        public List<T> All { get { lock (events) return events.ToList(); } }
    }
}
