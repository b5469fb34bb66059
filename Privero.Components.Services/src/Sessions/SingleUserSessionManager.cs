/*
 * Tracks a single active user from skeleton frames and turns that user's active hand position into
 * a smoothed cursor in the 0..1 range. A hello-wave event chooses the user and hand. Each skeleton
 * frame then finds that user's skeleton, measures body size once per selection, maps the hand into
 * a rectangle anchored at the torso, and raises SessionUpdated with the state, user, hand side and
 * cursor. Once the hand drops out of range the state stays Lost until a hand is raised above the
 * torso again.
 */
using System;
using System.Collections.Generic;
using Privero.Components.Common;
using Privero.Components.Common.Detectors;
using Privero.Components.Common.Dataflow;
using Privero.Components.GestureDetectors.Body;

namespace Privero.Components.Services.Sessions
{
    /// <summary>
    /// This class is designated for controlling single user session
    /// State Machine:
    ///     Not Active -> Active -> Not Active -> ...
    /// </summary>
    public class SingleUserSessionManager
    {
        #region "Input"
        /// <summary>
        ///  User sessions
        /// </summary>
        Dictionary<int, UserSession> users;

        #endregion

        #region "Output"
        /// <summary>
        /// Published with every SessionUpdated event: NonActive when no user is matched, Active
        /// while the hand is mapped, and Lost when the hand has left the active area.
        /// </summary>
        UserSessionState SesstionState { get; set; }
        #endregion

        #region "Variables"
        /// <summary>
        /// A value of -1 means no user is selected; the field is reset to -1 when a frame lacks
        /// that user or the user's torso.
        /// </summary>
        int activeUser;
        HandEnum activeHand;
        /// <summary>
        /// Cleared on a new wave or a null frame, so UpdateSize is retried on each frame until
        /// torso and both shoulders are visible.
        /// </summary>
        bool isBodySizeUpdated;

        /// <summary>
        /// The cursor starts at the centre and persists across frames, because the filter in
        /// UpdateCursor blends from it; the last value is reported even while inactive.
        /// </summary>
        double cursorX;
        double cursorY;
        #endregion


        #region "Events"
        public event EventHandler<SingleUserSessionDataFlowEventArg> SessionUpdated;
        #endregion

        #region "Parameters"
        /// <summary>
        /// For mapping
        /// </summary>
        float shoulderWidth = 350;
        /// <summary>
        /// These are defaults used until UpdateSize measures the user, in the same units as
        /// PositionRealWorld.
        /// </summary>
        float TorsoHeight = 500;
        float activeToBottom = 150;
        /// <summary>
        /// The mapped width is shoulderWidth times (factorOpposite + factorExtend); with the
        /// defaults that is 350 * 1.7 = 595.
        /// </summary>
        float factorOpposite = 0.2f;
        float factorExtend = 1.5f;
        float factorUpwards = 1.2f;
        #endregion

        #region "Constructor"
        /// <summary>
        /// Single user session manager constructor
        /// </summary>
        /// <param name="sp">skeleton provider</param>
        /// <param name="bd">Body gesture detector</param>
        public SingleUserSessionManager(SkeletonProvider sp, BodyGestureDetector bd)
        {
            // Initialize 
            users = new Dictionary<int, UserSession>();

            // Set state to non-active
            SesstionState = UserSessionState.NonActive;

            // Handle event from Skeleton Provider
            sp.SkeletonUpdated += new EventHandler<SkeletonDataFlowEventArg>(OnSkeletonUpdated);

            // Handle event from Body Gesture Dectector
            bd.HelloWaveUpdated += new EventHandler<HelloWaveDataFlowEventArg>(OnHelloWaveUpdated);

            activeHand = HandEnum.Right;
            activeUser = -1;
            isBodySizeUpdated = false;
            cursorX = 0.5;
            cursorY = 0.5;
        }

        #endregion

        /// <summary>
        /// A wave from a different user takes over and forces a new size measurement. A repeated
        /// wave from the current user is ignored, so it changes neither the hand nor the measured
        /// size.
        /// </summary>
        void OnHelloWaveUpdated(object sender, HelloWaveDataFlowEventArg e)
        {
            if (activeUser != e.Id)
            {
                activeUser = e.Id;
                activeHand = e.Hand;
                isBodySizeUpdated = false;
            }
        }

        /// <summary>
        /// Callback of Skeleton Provider
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">Skeleton data</param>
        void OnSkeletonUpdated(object sender, SkeletonDataFlowEventArg e)
        {
            // On a null frame activeUser is kept, so the same user is picked up again once
            // skeletons return; only the size is remeasured.
            if (e.IsNullResult)
            {
                SesstionState = UserSessionState.NonActive;
                isBodySizeUpdated = false;
                if (SessionUpdated != null)
                    SessionUpdated(this, new SingleUserSessionDataFlowEventArg(SesstionState, activeUser, (activeHand == HandEnum.Right), cursorX, cursorY, e.TimeStamp));
                return;
            }

            bool updated = false;
            foreach (Skeleton sk in e.Skeletons)
                if (sk.UserId == activeUser && IsUserAvailable(sk))
                {

                    if (!isBodySizeUpdated)
                    {
                        UpdateSize(sk);
                    }

                    // Lost is sticky, because Mapping is not retried until CheckSleeping sees a
                    // hand raised above the torso.
                    if (SesstionState != UserSessionState.Lost) // Keep mapping until the hand is lost
                        SesstionState = Mapping(sk);
                    else
                        if(CheckSleeping(sk) == UserSessionState.Active)
                            SesstionState = Mapping(sk);

                    updated = true;

                }


            // The user is dropped when no skeleton with that id and a visible torso is found, so a
            // new wave is needed to resume.
            if (!updated)
            {
                activeUser = -1;
                SesstionState = UserSessionState.NonActive;
            }

            if (SessionUpdated != null)
                SessionUpdated(this, new SingleUserSessionDataFlowEventArg(SesstionState, activeUser, (activeHand == HandEnum.Right), cursorX, cursorY, e.TimeStamp));
        }

        /// <summary>
        /// The torso height is twice the average shoulder Y minus the torso Y. For example,
        /// shoulders at 400 and a torso at 150 give 800 - 300 = 500.
        /// </summary>
        private void UpdateSize(Skeleton sk)
        {
            // Check neccesaries joints
            if (sk.Joints[JointNameEnum.Torso].IsAvailable
                && sk.Joints[JointNameEnum.LeftShoulder].IsAvailable 
                && sk.Joints[JointNameEnum.RightShoulder].IsAvailable)
            {
                // Update Shoulder Width
                double lenShoulderX = (sk.Joints[JointNameEnum.RightShoulder].PositionRealWorld.X - sk.Joints[JointNameEnum.LeftShoulder].PositionRealWorld.X);
                double lenShoulderY = (sk.Joints[JointNameEnum.RightShoulder].PositionRealWorld.Y - sk.Joints[JointNameEnum.LeftShoulder].PositionRealWorld.Y);
                double lenShoulderZ = (sk.Joints[JointNameEnum.RightShoulder].PositionRealWorld.Z - sk.Joints[JointNameEnum.LeftShoulder].PositionRealWorld.Z);

                // Obtain value
                shoulderWidth = (float)Math.Sqrt(lenShoulderX * lenShoulderX + lenShoulderY * lenShoulderY + lenShoulderZ * lenShoulderZ);

                // Update torso height
                TorsoHeight = sk.Joints[JointNameEnum.RightShoulder].PositionRealWorld.Y 
                    + sk.Joints[JointNameEnum.LeftShoulder].PositionRealWorld.Y 
                    - sk.Joints[JointNameEnum.Torso].PositionRealWorld.Y * 2;

                // Apply
                isBodySizeUpdated = true;
            }
        }

        private bool IsUserAvailable(Skeleton sk)
        {
            if (!sk.Joints[JointNameEnum.Torso].IsAvailable) return false;

            return true;
        }

        /// <summary>
        /// The X origin lies 0.2 shoulder widths left of the torso for the right hand, or 1.5
        /// widths for the left, so each hand gets a 1.7-width span. For example, with the torso at
        /// X 0, a width of 350 and the right hand at 280, the result is (280 + 70) / 350 / 1.7 ≈
        /// 0.59. A hand more than activeToBottom below the torso returns Lost.
        /// </summary>
        private UserSessionState Mapping(Skeleton sk)
        {
            float torsoY = 0.0f;
            float originalX = 0.0f;
            float originalY = 0.0f;

            // Get available hand
            Joint computeJoint = (activeHand == HandEnum.Left ? sk.Joints[JointNameEnum.LeftHand] : sk.Joints[JointNameEnum.RightHand]);

            if (!sk.Joints[JointNameEnum.Torso].IsAvailable) return UserSessionState.Lost;
            torsoY = sk.Joints[JointNameEnum.Torso].PositionRealWorld.Y;



            originalY = torsoY - activeToBottom;
            if (activeHand == HandEnum.Right)
            {
                originalX = sk.Joints[JointNameEnum.Torso].PositionRealWorld.X - shoulderWidth * factorOpposite;
            }
            else if (activeHand == HandEnum.Left)
            {
                originalX = sk.Joints[JointNameEnum.Torso].PositionRealWorld.X - shoulderWidth * factorExtend;
            }
            else
            {
                // Unknown active hand
                return UserSessionState.Lost;
            }

            // Check active range
            if (computeJoint.PositionRealWorld.Y < originalY) return UserSessionState.Lost;

            // Convert and mapping to 0 .. 1 plane
            float convertedX = (computeJoint.PositionRealWorld.X - originalX) / shoulderWidth / (factorOpposite + factorExtend);
            // Y is inverted so that a higher hand gives a smaller value. With a TorsoHeight of
            // 500, a hand at torso height maps to 1, and a hand 600 above maps to 0. Hands below
            // the torso exceed 1 and are clamped below.
            float convertedY = 1.0f - (computeJoint.PositionRealWorld.Y - torsoY) / TorsoHeight / factorUpwards;

            // Normalize
            convertedX = Math.Min(1, Math.Max(0, convertedX));
            convertedY = Math.Min(1, Math.Max(0, convertedY));

            UpdateCursor(convertedX, convertedY);

            return UserSessionState.Active;
        }

        /// <summary>
        /// The blend weight is 0.99 - 8 * distance, floored at 0. For example, a distance of 0.05
        /// gives 0.59, so the cursor moves 41% toward the target. Jumps of about 0.124 or more snap
        /// straight to it.
        /// </summary>
        private void UpdateCursor(float x, float y)
        {
            // Experimental Filter
            double lenX = cursorX - x;
            double lenY = cursorY - y;
            double len = Math.Sqrt(lenX * lenX + lenY * lenY);

            double filter = Math.Max(0, 0.99 - len * 8);
            cursorX = cursorX * filter + x * (1.0 - filter);
            cursorY = cursorY * filter + y * (1.0 - filter);
        }

        /// <summary>
        /// The function returns Active if the active hand is above the torso; otherwise, if the
        /// other hand is above it, it switches activeHand to that hand. It does not move the
        /// cursor; the caller runs Mapping afterwards.
        /// </summary>
        private UserSessionState CheckSleeping(Skeleton sk)
        {
            float torsoY = 0.0f;
            
            // Get available hand
            Joint computeJoint = (activeHand == HandEnum.Left ? sk.Joints[JointNameEnum.LeftHand] : sk.Joints[JointNameEnum.RightHand]);
            if (!sk.Joints[JointNameEnum.Torso].IsAvailable) return UserSessionState.Lost;
            torsoY = sk.Joints[JointNameEnum.Torso].PositionRealWorld.Y;

            // Check if current hand are put down
            if (computeJoint.PositionRealWorld.Y > torsoY) return UserSessionState.Active;

            // Check another side
            HandEnum anohterHand = (activeHand == HandEnum.Right ? HandEnum.Left : HandEnum.Right);
            computeJoint = (anohterHand == HandEnum.Left ? sk.Joints[JointNameEnum.LeftHand] : sk.Joints[JointNameEnum.RightHand]);

            if (computeJoint.PositionRealWorld.Y > torsoY)
            {
                activeHand = anohterHand;
                return UserSessionState.Active;
            }
                 
            return UserSessionState.Lost;

        }

    }

    /// <summary>
    /// Object define user infomation based on skeleton, paitence concept,....
    /// </summary>
    class UserSession
    {
        private int Id { get; set; }
        private UserSessionState State { get; set; }
        private JointNameEnum ActiveHand { get; set; }

        public UserSession() 
        { 
        }

        public void Update(Skeleton sk)
        {
        }


    }
}
