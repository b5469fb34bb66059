/*
 * Merges skeletons from one detector with hands from a separate hand detector by overwriting
 * skeleton hand joints with matched hand positions. Both detectors' events feed a result pool
 * keyed by timestamp. For each timestamp, ProcessAndUpdate pairs the skeleton and hand arrays,
 * runs Sync, raises SkeletonUpdated, and then tells the hand detector where to start tracking and
 * which hand ids went unmatched. Per-user bindings persist between frames in SyncSkeleton entries,
 * and a countdown limits how often tracking requests are issued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privero.Components.Common;
using Privero.Components.Common.Configurables;
using Privero.Components.Common.Detectors;
using Privero.Components.Common.Dataflow;

namespace Privero.Components.NIContext
{
	/// <summary>
	/// Per-user binding state. StartTrackingTime keeps the first frame's timestamp while TimeStamp
	/// follows updates, so Sync can tell a user first seen this frame. IsSkeletonSufficient is true
	/// only when SpineShoulder, SpineMid, SpineBase and Neck are all available.
	/// </summary>
	internal class SyncSkeleton
	{
		internal Common.Skeleton skeleton { get; set; }
		internal bool IsSkeletonSufficient { get;set;}
		internal bool IsLeftHandSync { get; set; }
		internal bool IsRightHandSync { get; set; }
		internal int LeftHandId { get; set; }
		internal int RightHandId { get; set; }
		internal long TimeStamp { get; set; }
		internal long StartTrackingTime { get; private set; }
		internal SyncSkeleton(Common.Skeleton skeleton, long timeStamp)
		{
			this.skeleton = skeleton;
			TimeStamp = timeStamp;
			StartTrackingTime = timeStamp;
			LeftHandId = 0;
			RightHandId = 0;
			IsLeftHandSync = false;
			IsRightHandSync = false;
			
			if(skeleton.Joints[JointNameEnum.SpineShoulder].IsAvailable
				&& skeleton.Joints[JointNameEnum.SpineMid].IsAvailable
				&& skeleton.Joints[JointNameEnum.SpineBase].IsAvailable
				&& skeleton.Joints[JointNameEnum.Neck].IsAvailable)
				IsSkeletonSufficient = true;
			else IsSkeletonSufficient = false;
		}
	}

    public class SkeletonSycWithHandDetectorNI : AbstractDetectorAndProducer, SkeletonProvider
    {
        private const int RequestInterv = 30;
        /// <summary>
        /// Keyed by UserId; it survives between frames so hand bindings carry over, and it is
        /// emptied whenever a frame has no skeletons.
        /// </summary>
        private Dictionary<int, SyncSkeleton> syncSkeletons = new Dictionary<int, SyncSkeleton>();
		private SkeletonDetectorNI skeletonDetectorNI;
		private HandsDetectorNI handsDetectorNI;
        /// <summary>
        /// Decremented on every Sync call across all timestamps. The request window (value equal to
        /// RequestInterv) opens every 31 calls: from 30 the value falls to 0 over 30 calls, and the
        /// 31st call sees 0, resets it and requests. The first call never requests.
        /// </summary>
        private int requestCoolDown = RequestInterv;
        /// <summary>
        /// CurrentValue is the largest distance at which an already bound hand stays bound to its
        /// skeleton's hand joint.
        /// </summary>
        public SliderRange ReSyncTriggerRange { get; set; }

		public SkeletonSycWithHandDetectorNI(SkeletonDetectorNI skeletonDetectorNI, HandsDetectorNI handsDetectorNI)
        {
			this.skeletonDetectorNI = skeletonDetectorNI;
            this.skeletonDetectorNI.SkeletonUpdated += this.OnSkeletonUpdated;
			this.handsDetectorNI = handsDetectorNI;
            this.handsDetectorNI.HandsUpdated += OnHandsUpdated;
            ReSyncTriggerRange = new SliderRange(50, 200, 50, 100);
		}

		protected override void InitializeResultCollection()
		{
			base.InitializeResultCollection(typeof(Common.Skeleton[]), typeof(HandJoint[]));
		}

		public event EventHandler<SkeletonDataFlowEventArg> SkeletonUpdated;

		/// <summary>
		/// Writes into the pool under the same lock that ProcessAndUpdate reads it with. An empty
		/// result is stored as null, which Sync treats as no users and so clears every binding.
		/// </summary>
		private void OnSkeletonUpdated(object sender, SkeletonDataFlowEventArg e)
		{
			lock (this)
			{
				if (e.IsNullResult)
				{
					ReceiveAnyUpdate(null, typeof(Common.Skeleton[]), e.TimeStamp);
				}
				else
                    ReceiveAnyUpdate(e.Skeletons, typeof(Common.Skeleton[]), e.TimeStamp);
			}
		}

        /// <summary>
        /// A null hand array leaves every bound hand id missing, so Sync unbinds each slot whose
        /// skeleton joint is available.
        /// </summary>
        private void OnHandsUpdated(object sender, HandsDataFlowEventArg e)
        {
            lock(this)
            {
                if(e.IsNullResult)
                    ReceiveAnyUpdate(null, typeof(Common.HandJoint[]), e.TimeStamp);
                else
                    ReceiveAnyUpdate(e.Hands, typeof(Common.HandJoint[]), e.TimeStamp);
            }
        }

        /// <summary>
        /// Euclidean distance; for example, (0,0,0) to (3,4,0) gives 5.
        /// </summary>
        private double CalDistance(Vector3 vec1, Vector3 vec2)
        {
            double diffX = vec1.X - vec2.X;
            double diffY = vec1.Y - vec2.Y;
            double diffZ = vec1.Z - vec2.Z;

            return Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);
        }

        protected override void ProcessAndUpdate()
        {
            // With no subscriber nothing is processed, so bindings and the request countdown do
            // not advance.
            EventHandler<SkeletonDataFlowEventArg> handler = SkeletonUpdated;
            if (handler == null)
                return;
            lock (this)
            {
                foreach (var kvp in this.resultPool)
                {
                    var requestedToTrackHands = new List<Vector3>();
					var results = kvp.Value.ToList();
					// Results are matched by exact runtime type, and a missing type yields null,
					// which Sync accepts for both arrays.
					var skeletons = results.Find(s => s != null && s.GetType().Equals(typeof(Common.Skeleton[]))) as Common.Skeleton[];
					var hands = results.Find(d => d != null && d.GetType().Equals(typeof(HandJoint[]))) as HandJoint[];
                    var remainingHands = Sync(ref skeletons, hands, kvp.Key, requestedToTrackHands);
                    // Raised after Sync so the skeletons already carry hand joints taken from the
                    // hand detector.
                    handler(this, new SkeletonDataFlowEventArg(skeletons, kvp.Key));
                    handsDetectorNI.RequestToTrackAndStop(requestedToTrackHands.ToArray(), remainingHands, kvp.Key);
                }
            }
        }

        /// <summary>
        /// Returns the ids of hands bound to no skeleton and fills requestedToTrackHands with
        /// positions where tracking should start. Joints of the passed skeletons are overwritten in
        /// place.
        /// </summary>
        private int[] Sync(ref Common.Skeleton[] skeletons, HandJoint[] hands, long timeStamp, List<Vector3> requestedToTrackHands)
        {
            if(requestCoolDown-- == 0)
            {
                requestCoolDown = RequestInterv;
            }
            var remainingHands = new Dictionary<int, HandJoint>();
            if(hands != null)
                remainingHands = hands.ToDictionary(h => h.Id, h => h);
            if (skeletons == null)
            {
                syncSkeletons.Clear();
                return remainingHands.Keys.ToArray();
            }
            foreach (Common.Skeleton skeleton in skeletons)
            {
                
                // Known user: each bound hand is kept only if its id is still reported and it lies
                // within ReSyncTriggerRange.CurrentValue of the skeleton's joint. A kept hand
                // replaces the joint and leaves remainingHands, so the matching loop below cannot
                // reuse it.
                if (syncSkeletons.ContainsKey(skeleton.UserId))
                {
                    syncSkeletons[skeleton.UserId].TimeStamp = timeStamp;
                    syncSkeletons[skeleton.UserId].skeleton = skeleton;
                    // When the skeleton does not report this joint, the binding flag is left
                    // unchanged.
                    if(skeleton.Joints[JointNameEnum.HandLeft].IsAvailable && syncSkeletons[skeleton.UserId].IsLeftHandSync)
                    {
                        if(remainingHands.ContainsKey(syncSkeletons[skeleton.UserId].LeftHandId))
                        {
                            var hand = remainingHands[syncSkeletons[skeleton.UserId].LeftHandId];
                            double distance = CalDistance(hand.PositionRealWorld, skeleton.Joints[JointNameEnum.HandLeft].PositionRealWorld);
                            // With CurrentValue 100, a hand 80 away stays bound, while one 120
                            // away is unbound and its slot is freed for the matching loop below.
                            if (distance < ReSyncTriggerRange.CurrentValue)
                            {
                                skeleton.Joints[JointNameEnum.HandLeft] = new Joint(skeleton.UserId, hand.PositionProjective, hand.PositionRealWorld, JointNameEnum.HandLeft);
								remainingHands.Remove(hand.Id);
                            }
							else
							{
								syncSkeletons[skeleton.UserId].IsLeftHandSync = false;
							}
                        }
						else
						{
							syncSkeletons[skeleton.UserId].IsLeftHandSync = false;
						}
                    }

					if (skeleton.Joints[JointNameEnum.HandRight].IsAvailable && syncSkeletons[skeleton.UserId].IsRightHandSync)
					{
						if (remainingHands.ContainsKey(syncSkeletons[skeleton.UserId].RightHandId))
						{
							var hand = remainingHands[syncSkeletons[skeleton.UserId].RightHandId];
							double distance = CalDistance(hand.PositionRealWorld, skeleton.Joints[JointNameEnum.HandRight].PositionRealWorld);
                            if (distance < ReSyncTriggerRange.CurrentValue)
                            {
                                skeleton.Joints[JointNameEnum.HandRight] = new Joint(skeleton.UserId, hand.PositionProjective, hand.PositionRealWorld, JointNameEnum.HandRight);
                                remainingHands.Remove(hand.Id);
                            }
							else
							{
								syncSkeletons[skeleton.UserId].IsRightHandSync = false;
							}
						}
						else
						{
							syncSkeletons[skeleton.UserId].IsRightHandSync = false;
						}
					}
                    
                }
                else
                {
                    // New user: StartTrackingTime equals this timestamp, which keeps the user out
                    // of hand matching and out of the late request block this frame. During a
                    // request window, its available hand joints are requested here instead.
                    syncSkeletons[skeleton.UserId] = new SyncSkeleton(skeleton, timeStamp);
                    if (skeleton.Joints[JointNameEnum.HandLeft].IsAvailable && requestCoolDown == RequestInterv)
                    {
                        requestedToTrackHands.Add(skeleton.Joints[JointNameEnum.HandLeft].PositionRealWorld);
                    }
                    if (skeleton.Joints[JointNameEnum.HandRight].IsAvailable && requestCoolDown == RequestInterv)
                    {
                        requestedToTrackHands.Add(skeleton.Joints[JointNameEnum.HandRight].PositionRealWorld);
                    }
                }
            }
            
            foreach(Common.Skeleton skeleton in skeletons)
            {
                if(syncSkeletons[skeleton.UserId].TimeStamp <timeStamp)
                {
                    syncSkeletons.Remove(skeleton.UserId);
                }
            }
            // Matched ids are removed after the loop, because removing from remainingHands while
            // enumerating its Values would throw.
            var handsInUse = new List<int>();
            foreach(HandJoint hand in remainingHands.Values)
            {
                // Greedy nearest match: each leftover hand goes to the closest unbound slot among
                // users not new this frame, but only if that slot is closer than 100. Ties keep
                // the earlier skeleton and the left side. The chosen slot is flagged synced at
                // once, so later hands cannot take it.
                double smallestDistance = 100;
                int skeIdx = -1;
				JointNameEnum handSide = JointNameEnum.HandLeft;
                for (int i = 0; i < skeletons.Length;i++)
                {
                    var skeleton = skeletons[i];
                    if(syncSkeletons[skeleton.UserId].StartTrackingTime != timeStamp)
                    {
                        if(!syncSkeletons[skeleton.UserId].IsLeftHandSync)
                        {
                            double disToCenterBody = CalDistance(hand.PositionRealWorld, skeleton.Joints[JointNameEnum.HandLeft].PositionRealWorld);
                            if (disToCenterBody < smallestDistance)
                            {
                                smallestDistance = disToCenterBody;
                                skeIdx = i;
                                handSide = JointNameEnum.HandLeft;
                            }
                        }
                        if (!syncSkeletons[skeleton.UserId].IsRightHandSync)
                        {
                            double disToCenterBody = CalDistance(hand.PositionRealWorld, skeleton.Joints[JointNameEnum.HandRight].PositionRealWorld);
                            if (disToCenterBody < smallestDistance)
                            {
                                smallestDistance = disToCenterBody;
                                skeIdx = i;
                                handSide = JointNameEnum.HandRight;
                            }
                        }
                    }
                    
                }
                if(skeIdx != -1)
                {
                    handsInUse.Add(hand.Id);
                    if(handSide == JointNameEnum.HandLeft)
                    {
                        skeletons[skeIdx].Joints[JointNameEnum.HandLeft] = new Joint(skeletons[skeIdx].UserId, hand.PositionProjective, hand.PositionRealWorld, JointNameEnum.HandLeft);
                        int userId = skeletons[skeIdx].UserId;
                        syncSkeletons[userId].LeftHandId = hand.Id;
                        syncSkeletons[userId].IsLeftHandSync = true;
                    }
                    else
                    {
                        skeletons[skeIdx].Joints[JointNameEnum.HandRight] = new Joint(skeletons[skeIdx].UserId, hand.PositionProjective, hand.PositionRealWorld, JointNameEnum.HandRight);
                        int userId = skeletons[skeIdx].UserId;
                        syncSkeletons[userId].RightHandId = hand.Id;
                        syncSkeletons[userId].IsRightHandSync = true;
                    }
                }
            }
            foreach(int handIdx in handsInUse)
            {
                remainingHands.Remove(handIdx);
            }
			// During a request window, each unbound hand slot of a user who is not new asks for
			// tracking at that skeleton's hand joint position.
			if (requestCoolDown == RequestInterv)
			{
				foreach (Common.Skeleton skeleton in skeletons)
				{
					if (syncSkeletons[skeleton.UserId].StartTrackingTime != timeStamp)
					{
						if (!syncSkeletons[skeleton.UserId].IsLeftHandSync)
						{
							requestedToTrackHands.Add(skeleton.Joints[JointNameEnum.HandLeft].PositionRealWorld);
						}
						if (!syncSkeletons[skeleton.UserId].IsRightHandSync)
						{
							requestedToTrackHands.Add(skeleton.Joints[JointNameEnum.HandRight].PositionRealWorld);
						}
					}
				}
			}
			// These ids matched no skeleton; ProcessAndUpdate passes them to
			// RequestToTrackAndStop.
			return remainingHands.Keys.ToArray();
        }
    }
}
