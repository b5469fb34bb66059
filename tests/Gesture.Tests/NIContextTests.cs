using System.Linq;
using OpenNI;
using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Gestures;
using Privero.Components.NIContext;
using Xunit;

namespace Gesture.Tests
{
    public class NIContextTests
    {
        [Fact]
        public void EachProducerAndDetectorRaisesItsEventFromCameraFrames()
        {
            using (Rig rig = new Rig(8, 6))
            {
                var depth = new Probe<DepthDataFlowEventArg>();
                var image = new Probe<ImageDataFlowEventArg>();
                var users = new Probe<UsersDataFlowEventArg>();
                var hands = new Probe<HandsDataFlowEventArg>();
                var skeletons = new Probe<SkeletonDataFlowEventArg>();
                var raw = new Probe<RawGestureDataFlowEventArg>();
                var sync = new Probe<SkeletonDataFlowEventArg>();
                DepthProducerNI dp = rig.Add(new DepthProducerNI(rig.Ctx));
                dp.DepthUpdated += depth.On;
                rig.Add(new ImageProducerNI(rig.Ctx)).ImageUpdated += image.On;
                rig.Add(new UsersDetectorNI(rig.Ctx)).UsersUpdated += users.On;
                HandsDetectorNI hd = rig.Add(new HandsDetectorNI(rig.Ctx));
                hd.HandsUpdated += hands.On;
                SkeletonDetectorNI sd = rig.Add(new SkeletonDetectorNI(rig.Ctx));
                sd.SkeletonUpdated += skeletons.On;
                rig.Add(new RawGestureDetectorNI(rig.Ctx)).RawGestureUpdated += raw.On;
                rig.Add(new SkeletonSycWithHandDetectorNI(sd, hd)).SkeletonUpdated += sync.On;

                System.Func<Frame> full = () =>
                {
                    Frame f = Rig.Of(Rig.Body());
                    f.Depth = Enumerable.Repeat((short)1500, 48).ToArray();
                    f.Image = Enumerable.Range(0, 144).Select(b => (byte)b).ToArray();
                    f.UsersMap = Enumerable.Repeat((short)1, 48).ToArray();
                    f.Poses[1] = "Psi";
                    f.Hands[5] = new Point3D(260, -250, 2000);
                    f.Gestures.Add(new System.Collections.Generic.KeyValuePair<string, Point3D>("Wave", new Point3D(250, -250, 2000)));
                    return f;
                };
                long first = rig.Play(full());
                sync.At(first);
                long second = rig.Play(full());
                sync.At(second);
                // A frame without streams gives null results, and the detectors go on with the next frame.
                long empty = rig.Play(new Frame());
                Assert.True(raw.At(empty).IsNullResult && skeletons.At(empty).IsNullResult);
                Assert.NotNull(depth.At(rig.Play(full())));

                Assert.Equal(8, dp.Width);
                Assert.Equal(1500, depth.At(first).Depth.Data[5, 7, 0]);
                Assert.Equal(3, image.At(first).Image.Data[0, 1, 0]);
                Assert.Equal(1, users.At(first).UsersMap.Data[5, 7, 0]);
                HandJoint hand = hands.At(first).Hands.Single();
                Assert.Equal(new[] { 5, 1 }, new[] { hand.Id, hand.UserId });

                Skeleton sk = skeletons.At(first).Skeletons.Single();
                Assert.Equal(1, sk.UserId);
                Assert.Equal("Psi", sk.Pose);
                Assert.True(sk.Joints[JointNameEnum.HandRight].IsAvailable);
                Assert.False(sk.Joints[JointNameEnum.Waist].IsAvailable);
                Assert.True(sk.Joints[JointNameEnum.Head].PositionProjective.Y < sk.Joints[JointNameEnum.Torso].PositionProjective.Y);

                RawHandGesture[] gestures = raw.At(first).RawHandGestures;
                Assert.Contains(gestures, g => g.Id == 1 && g.JointName == JointNameEnum.HandRight && g.RawHandGestureName == RawHandGestureEnum.Wave);
                Assert.Contains(gestures, g => g.Id == 5 && g.JointName == JointNameEnum.HandSkeletonTrack);

                // A user's hand joint is taken over by the tracked hand from the frame after it is first seen.
                Assert.Equal(250, sync.At(first).Skeletons[0].Joints[JointNameEnum.HandRight].PositionRealWorld.X);
                Assert.Equal(260, sync.At(second).Skeletons[0].Joints[JointNameEnum.HandRight].PositionRealWorld.X);
                Assert.Equal(-250, sync.At(second).Skeletons[0].Joints[JointNameEnum.HandLeft].PositionRealWorld.X);
            }
        }
    }
}
