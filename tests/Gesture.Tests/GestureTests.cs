using System.Collections.Generic;
using System.Linq;
using OpenNI;
using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Gestures;
using Privero.Components.GestureDetectors.Body;
using Privero.Components.GestureDetectors.Finger;
using Privero.Components.NIContext;
using Xunit;
using Action = Privero.Components.Common.Gestures.FingerGesture.FingerGestureAction;

namespace Gesture.Tests
{
    public class GestureTests
    {
        private static BodyGesture[] LastBodyGestures(params Dictionary<SkeletonJoint, SkeletonJointPosition>[] frames)
        {
            using (Rig rig = new Rig())
            {
                var probe = new Probe<BodyGestureDataFlowEventArg>();
                rig.Add(new BodyGestureDetector(rig.Add(new SkeletonDetectorNI(rig.Ctx)))).BodyGestureUpdated += probe.On;
                long ts = 0;
                foreach (var body in frames) probe.At(ts = rig.Play(Rig.Of(body)));
                return probe.At(ts).BodyGestures;
            }
        }

        [Fact]
        public void RaisedHandSwungAcrossTheElbowIsAWave()
        {
            var before = LastBodyGestures(Rig.Body(right: new Point3D(200, 500, 2000)), Rig.Body(right: new Point3D(200, 500, 2000))).Single();
            var after = LastBodyGestures(Rig.Body(right: new Point3D(200, 500, 2000)), Rig.Body(right: new Point3D(200, 500, 2000)), Rig.Body(right: new Point3D(300, 500, 2000))).Single();
            Assert.False(before.IsWavingLeft || before.IsWavingRight);
            Assert.True(after.IsWavingRight);
        }

        [Theory]
        [InlineData(100, -100, 1800, true)]    // crossed in front of the chest
        [InlineData(-100, 100, 1800, false)]   // not crossed
        [InlineData(100, -100, 1600, false)]   // too far in front of the body
        public void CrossedArmsInFrontOfTheChestAreAnEmbrace(float leftX, float rightX, float z, bool embracing)
        {
            var g = LastBodyGestures(Rig.Body(left: new Point3D(leftX, 200, z), right: new Point3D(rightX, 200, z))).Single();
            Assert.Equal(embracing, g.IsEmbracing);
        }

        [Fact]
        public void AnEmbraceEndsWithinItsHoldWhenTheArmsOpenAndTheHandsAreThenLost()
        {
            var handsLost = Rig.Body();
            handsLost[SkeletonJoint.LeftHand] = handsLost[SkeletonJoint.RightHand] = new SkeletonJointPosition(new Point3D(), 0);
            var frames = new[] { Rig.Body(left: new Point3D(100, 200, 1800), right: new Point3D(-100, 200, 1800)), Rig.Body() };
            Assert.False(LastBodyGestures(frames.Concat(Enumerable.Repeat(handsLost, 10)).ToArray()).Single().IsEmbracing);
        }

        [Fact]
        public void HandSwungSideToSideGreetsByTheEndOfTheThirdFullSwing()
        {
            using (Rig rig = new Rig())
            {
                var waves = new Probe<HelloWaveDataFlowEventArg>();
                var body = new Probe<BodyGestureDataFlowEventArg>();
                BodyGestureDetector bd = rig.Add(new BodyGestureDetector(rig.Add(new SkeletonDetectorNI(rig.Ctx))));
                bd.HelloWaveUpdated += waves.On;
                bd.BodyGestureUpdated += body.On;
                // The right hand swings 200 mm out and back, four frames each way.
                int[] x = { 0, 50, 100, 150, 200, 150, 100, 50 };
                for (int i = 0; i < 24; i++) body.At(rig.Play(Rig.Of(Rig.Body(right: new Point3D(x[i % 8], 500, 2000)))));
                Assert.Equal(HandEnum.Right, waves.All.Single().Hand);
            }
        }

        /// <summary>Depth frame with a hand at the given point: palm and four spread fingers, or a fist.</summary>
        private static short[] HandDepth(Context camera, Point3D hand, bool open)
        {
            short[] depth = new short[camera.XRes * camera.YRes];
            Point3D c = camera.ConvertRealWorldToProjective(hand);
            System.Action<int, int, int, int> box = (x0, y0, w, h) =>
            {
                for (int y = y0; y < y0 + h; y++)
                    for (int x = x0; x < x0 + w; x++)
                        depth[(int)(c.Y + y) * camera.XRes + (int)(c.X + x)] = (short)hand.Z;
            };
            box(-35, -10, 70, 50);
            for (int f = 0; f < 4; f++)
                if (open) box(-35 + f * 20, -60, 10, 50);
            if (!open) box(-35, -30, 70, 20);
            return depth;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClosingAndOpeningASteadyHandPressesAndReleases(bool trackedHand)
        {
            using (Rig rig = new Rig(640, 480))
            {
                var probe = new Probe<FingerGestureDataFlowEventArg>();
                DepthProducerNI dp = rig.Add(new DepthProducerNI(rig.Ctx));
                RawGestureDetectorNI rg = rig.Add(new RawGestureDetectorNI(rig.Ctx));
                if (trackedHand)
                    rig.Add(new FingerGestureOnHandDetector(rig.Add(new HandsDetectorNI(rig.Ctx)), dp, rg)).FingerGestureUpdated += probe.On;
                else
                    rig.Add(new FingerGestureDetector(rig.Add(new SkeletonDetectorNI(rig.Ctx)), dp, rg)).FingerGestureUpdated += probe.On;

                Point3D hand = new Point3D(100, 100, 800);
                var seen = new List<FingerGesture>();
                foreach (bool open in new[] { true, true, true, false, false, true })
                {
                    Frame f = Rig.Of(Rig.Body(z: 1000, right: hand));
                    f.Depth = HandDepth(rig.Camera, hand, open);
                    f.UsersMap = new short[640 * 480];
                    f.Hands[1] = hand;
                    seen.Add(probe.At(rig.Play(f)).FingerGestures.First(g => trackedHand || g.JointName == JointNameEnum.HandRight));
                }

                Assert.Equal(new[] { true, true, true, false, false, true }, seen.Select(g => g.IsOpen));
                Action down = trackedHand ? Action.GrabUp : Action.Mouse_Down, up = trackedHand ? Action.GrabDown : Action.Mouse_Up;
                Assert.Equal(string.Join(",", new[] { Action.NONE, Action.NONE, Action.NONE, down, Action.NONE, up }), string.Join(",", seen.Select(g => g.Action)));
                Assert.False(seen[0].IsOutOfRange);
            }
        }
    }
}
