using System;
using System.Drawing;
using System.Linq;
using OpenNI;
using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.GestureDetectors.Body;
using Privero.Components.NIContext;
using Privero.Components.Services;
using Privero.Components.Services.Sessions;
using Xunit;

namespace Gesture.Tests
{
    /// <summary>
    /// The gesture pipeline as a program joins it, from the stand-in camera: depth and users map,
    /// skeletons, hello-wave, single-user session with the hand cursor, and the cutoff depth bitmap.
    /// </summary>
    public class SessionTests
    {
        private static Frame Scene(float rightHandX, float rightHandY)
        {
            // User 1 stands still on the left; user 2 on the right moves its right hand.
            Frame f = Rig.Of(Rig.Body(-600), Rig.Body(600, right: new Point3D(rightHandX, rightHandY, 2000)));
            f.Depth = Enumerable.Repeat((short)1500, 160 * 120).ToArray();
            f.UsersMap = Enumerable.Range(0, 160 * 120).Select(i => (short)(i % 160 < 60 ? 1 : i % 160 >= 100 ? 2 : 0)).ToArray();
            return f;
        }

        [Fact]
        public void HelloWavePicksTheActiveUserWhoseHandSteersTheSmoothedCursorAndIsTintedInTheCutoff()
        {
            using (Rig rig = new Rig())
            {
                var session = new Probe<SingleUserSessionDataFlowEventArg>();
                var hello = new Probe<HelloWaveDataFlowEventArg>();
                var cutoff = new Probe<BitmapDataFlowEventArg>();
                SkeletonDetectorNI sd = rig.Add(new SkeletonDetectorNI(rig.Ctx));
                BodyGestureDetector bd = rig.Add(new BodyGestureDetector(sd));
                bd.HelloWaveUpdated += hello.On;
                var ssm = new SingleUserSessionManager(sd, bd);
                ssm.SessionUpdated += session.On;
                var cut = rig.Add(new CutoffDepthProducer(rig.Add(new DepthProducerNI(rig.Ctx)), rig.Add(new UsersDetectorNI(rig.Ctx)), ssm));
                cut.CutoffDepthUpdated += cutoff.On;
                Func<float, float, SingleUserSessionDataFlowEventArg> play = (x, y) =>
                {
                    long ts = rig.Play(Scene(x, y));
                    cutoff.At(ts);
                    return session.At(ts);
                };

                SingleUserSessionDataFlowEventArg s = play(850, 100);
                Assert.Equal(UserSessionState.NonActive, s.SesstionState);
                // Regular side-to-side swings of the right hand: 200 mm every 4 frames.
                for (int t = 0; t < 60 && s.SesstionState != UserSessionState.Active; t++)
                    s = play(850 + 100 - Math.Abs(t % 8 - 4) * 50, 100);
                Assert.Equal(new[] { 2 }, hello.All.Select(h => h.Id).Distinct());
                Assert.Equal(HandEnum.Right, hello.All[0].Hand);
                Assert.Equal(UserSessionState.Active, s.SesstionState);
                Assert.Equal(2, s.ActiveUser);
                Assert.True(s.IsRightHand);

                // A large jump moves the cursor at once: x spans 1.7 shoulder widths from 0.2 left
                // of the torso, y is 0 at 1.2 torso heights above the torso.
                play(1000, 100);
                s = play(600, 300);
                Assert.Equal(70.0 / 595, s.PosX, 3);
                Assert.Equal(1 - 300.0 / 600, s.PosY, 3);
                // A small move is smoothed: the cursor follows a 6 mm step (0.01) by about a tenth.
                double x0 = s.PosX;
                s = play(606, 300);
                Assert.InRange(s.PosX - x0, 0.0005, 0.002);

                // The session holder is tinted red, the other user grey, both shaded by depth (200 of 255).
                Bitmap bmp = cutoff.At(rig.Camera.FrameID).BitmapData;
                Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), bmp.GetPixel(130, 50).ToArgb());
                Assert.Equal(Color.FromArgb(165, 165, 165).ToArgb(), bmp.GetPixel(20, 50).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(80, 50).ToArgb());
                cut.IsActiveUserOnly = true;
                play(606, 300);
                Assert.Equal(Color.Black.ToArgb(), cutoff.At(rig.Camera.FrameID).BitmapData.GetPixel(20, 50).ToArgb());

                // The hand dropped below the active range loses the session; raised again it resumes.
                Assert.Equal(UserSessionState.Lost, play(606, -300).SesstionState);
                Assert.Equal(UserSessionState.Active, play(606, 100).SesstionState);
            }
        }
    }
}
