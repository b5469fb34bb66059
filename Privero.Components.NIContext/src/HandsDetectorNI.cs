/*
 * Combines hand positions from the context with a users map, producing hand joints that carry the
 * users-map value under each hand. The constructor subscribes to hand updates and creates its own
 * UsersDetectorNI, whose images arrive through OnUsersEvent. Both handlers store results by
 * timestamp in the base class's pool, and ProcessAndUpdate pairs the hands list and the users
 * image of each entry. RequestToTrackAndStop forwards positions and ids to the context through a
 * private event. Stop must get the same context so the subscriptions are removed.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.NIContext.Dataflow;
using Privero.Components.Common.Detectors;
using OpenNI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privero.Components.NIContext
{
    public class HandsDetectorNI : AbstractDetectorAndProducer
    {
        #region Fields

        /// <summary>
        /// Owned by this detector: it is created in the constructor and stopped in Stop.
        /// </summary>
        private UsersDetectorNI usersDetectorNI;

        #endregion

        #region Events

        public event EventHandler<HandsDataFlowEventArg> HandsUpdated;
        /// <summary>
        /// Private so that only RequestToTrackAndStop raises it; the constructor attaches the
        /// context's handler.
        /// </summary>
        private event EventHandler<TrackHandsFromSkeletonEventArgNI> TrackHandsFromSkeletonRequested;

        #endregion

        public HandsDetectorNI(NIContextHandler context)
        {
            context.StartHandsTracking(OnHandsEvent);

            usersDetectorNI = new UsersDetectorNI(context);
            usersDetectorNI.UsersUpdated += OnUsersEvent;

            //RequestToTrackAndStop is passed to the context
            this.TrackHandsFromSkeletonRequested += context.OnTrackHandsFromSkeletonRequested;
        }

        public void Stop(NIContextHandler context)
        {
            usersDetectorNI.UsersUpdated -= OnUsersEvent;
            usersDetectorNI.Stop(context);

            context.StopHandsTracking(OnHandsEvent);
            base.Stop();
        }

        #region AbstractDetectorAndProducer Methods

        protected override void InitializeResultCollection()
        {
            // Declares the two result slots the handlers fill, and ProcessAndUpdate finds them by
            // these exact runtime types.
            base.InitializeResultCollection(new Type[] { typeof(List<KeyValuePair<int, PositionInfo>>), typeof(Image<Gray, Byte>) });
        }

        #endregion

        private void OnHandsEvent(object sender, HandsDataFlowEventArgNI e)
        {
            lock (this)
            {
                if(e.IsNullResult)
                {

                    // A null or empty hand list is stored as null, so ProcessAndUpdate treats the
                    // entry as having no hands.
                    base.ReceiveAnyUpdate(null, typeof(List<KeyValuePair<int,PositionInfo>>), e.TimeStamp);
                }
                else
                {
                
                    base.ReceiveAnyUpdate(e.Hands, typeof(List<KeyValuePair<int,PositionInfo>>), e.TimeStamp);
                }
            }

        }

        private void OnUsersEvent(object sender, UsersDataFlowEventArg e)
        {
            lock (this)
            {
                if (e.IsNullResult)
                {
                    base.ReceiveAnyUpdate(null, typeof(Image<Gray, Byte>), e.TimeStamp);
                }
                else
                {
                    // The users map here is already the 8-bit gray image built by UsersDetectorNI,
                    // so it matches the declared slot type.
                    base.ReceiveAnyUpdate(e.UsersMap, typeof(Image<Gray, Byte>), e.TimeStamp);
                }
            }
        }

        #region Update

        public void RequestToTrackAndStop(Vector3[] hands, int[] handsToStop, long timeStamp)
        {
            // An empty positions array returns at once, so any ids to stop are not sent in that
            // case either.
            if (hands.Length == 0) return;
            Console.WriteLine("request " + hands.Length);
            List<Point3D> jnts = new List<Point3D>();
            foreach (Vector3 p in hands)
            {
                jnts.Add(new Point3D(p.X, p.Y, p.Z));
            }
            TrackHandsFromSkeletonRequested(this, new TrackHandsFromSkeletonEventArgNI(jnts.ToArray(),handsToStop, timeStamp));
            
        }

        protected override void ProcessAndUpdate()
        {

            // Copying the delegate keeps the null check and the later calls on the same subscriber
            // list; with no subscriber, nothing is processed.
            EventHandler<HandsDataFlowEventArg> handler = HandsUpdated;
            if (handler == null)
            {
                return;
            }
            //process hands and users 

            lock (this)
            {
                foreach (KeyValuePair<long, object[]> entry in resultPool)
                {
                    List<object> os = entry.Value.ToList();
                    object hs = os.Find(h => h != null && h.GetType().Equals(typeof(List<KeyValuePair<int, PositionInfo>>)));
                    Image<Gray, byte> us = os.Find(u => u != null && u.GetType().Equals(typeof(Image<Gray, byte>))) as Image<Gray, byte>;

                    // If the hands list or the users image is missing for this timestamp, an empty
                    // joint array is still published, giving one event per entry.
                    if (hs == null || us == null)
                    {
                        handler(this, new HandsDataFlowEventArg(new HandJoint[] { }, entry.Key));
                        continue;
                    }

                    List<HandJoint> hjs = new List<HandJoint>();
                    foreach (KeyValuePair<int, PositionInfo> h in hs as List<KeyValuePair<int,PositionInfo>>)
                    {
                        PositionInfo tempPos = h.Value;
                        // A real-world depth of 0 marks a hand as out of camera, and such hands
                        // are skipped.
                        Point3D posReal = tempPos.PositionRealWorld;

                        //don't add hands that are out of the camera
                        if (posReal.Z == 0) continue;

                        float[] posProjective = {tempPos.PositionProjective.X, tempPos.PositionProjective.Y, tempPos.PositionProjective.Z};
                        float[] posRealWorld = { tempPos.PositionRealWorld.X, tempPos.PositionRealWorld.Y, tempPos.PositionRealWorld.Z };


                        // X and Y are clamped so the users-map lookup stays in range; for example,
                        // on a 640-wide map X = -5 becomes 0 and X = 700 becomes 639.
                        posProjective[0] = Math.Min(Math.Max(0, posProjective[0]), us.Width - 1);
                        posProjective[1] = Math.Min(Math.Max(0, posProjective[1]), us.Height - 1);

                        // The second argument is the users-map value at row Y, column X, channel
                        // 0, which is the pixel under the clamped hand position.
                        hjs.Add(new HandJoint(h.Key,
                            (int)us.Data[(int)posProjective[1], (int)posProjective[0], 0],
                            new Vector3(posProjective),
                            new Vector3(posRealWorld)
                        ));
                    }


                    handler(this, new HandsDataFlowEventArg(hjs.ToArray(), entry.Key));
                }
            }
        }

        #endregion
    }
}
