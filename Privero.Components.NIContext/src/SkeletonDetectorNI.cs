/**
 * This detector is here to manage Skeleton raw data detection
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Detectors;
using Privero.Components.NIContext.Dataflow;

namespace Privero.Components.NIContext
{
    /// <summary>
    /// Handles skeleton detection via NI context
    /// </summary>
    public class SkeletonDetectorNI : AbstractDetectorAndProducer, SkeletonProvider
    {
        /// <summary>
        /// Latest pose names by user id; a single field, so the poses used in a pass come from the
        /// most recent event, not from the event matching each timestamp.
        /// </summary>
        private Dictionary<int, string> poses;

        /// <summary>
        /// Creates a SkeletonDetectorNI instance
        /// </summary>
        /// <param name="context">Context handler that contains raw skeleton generator</param>
        public SkeletonDetectorNI(NIContextHandler context)
        {
            // Hooks OnSkeletonEvent into the context's skeleton tracking; the same context must be
            // passed to Stop to unhook it.
            context.StartSkeletonTracking(OnSkeletonEvent);
        }

        /// <summary>
        /// Stops detection
        /// </summary>
        /// <param name="context">Context handler that contains raw skeleton generator</param>
        public void Stop(NIContextHandler context)
        {
            // Unhooks from the context before the base stops, so the handler stores nothing
            // further.
            context.StopSkeletonTracking(OnSkeletonEvent);
            base.Stop();
        }

        /// <summary>
        /// Creates result pool to store results
        /// </summary>
        protected override void InitializeResultCollection()
        {
            // The pool is set up for this exact list type; ProcessAndUpdate recognises stored
            // results by comparing against it.
            base.InitializeResultCollection(typeof(List<KeyValuePair<int, Dictionary<OpenNI.SkeletonJoint, PositionInfo>>>));
        }

        /// <summary>
        /// Triggered when skeletons have been updated
        /// </summary>
        public event EventHandler<SkeletonDataFlowEventArg> SkeletonUpdated;

        /// <summary>
        /// Sets a file that stores user body sizes
        /// </summary>
        /// <param name="context">Context handler that contains raw skeleton generator</param>
        /// <param name="fileName">File name</param>
        public void SetCalibrationData(NIContextHandler context, string fileName)
        {
            // Only forwards the file name to the context; nothing here opens or reads the file.
            context.SkeletonCalibrationData = fileName;
        }

        /// <summary>
        /// Triggered when skeleton generator has been updated
        /// </summary>
        /// <param name="sender">Pusher of the event</param>
        /// <param name="e">Additional data</param>
        private void OnSkeletonEvent(object sender, SkeletonDataFlowEventArgNI e)
        {
            // Uses the same instance lock as ProcessAndUpdate, so the pool and the poses field are
            // never changed mid-pass.
            lock (this)
            {
                // A null batch is stored under its timestamp so the next pass raises an event with
                // an empty skeleton array for that time.
                if (e.IsNullResult)
                {
                    base.ReceiveAnyUpdate(null, typeof(List<KeyValuePair<int, Dictionary<OpenNI.SkeletonJoint, PositionInfo>>>), e.TimeStamp);
                }
                else
                {
                    base.ReceiveAnyUpdate(e.Skeletons, typeof(List<KeyValuePair<int, Dictionary<OpenNI.SkeletonJoint, PositionInfo>>>), e.TimeStamp);
                }
                // Replaced even for a null batch; the field now refers to the event's own
                // dictionary object, not a copy.
                poses = e.Poses;
            }
        }

        /// <summary>
        /// Processes raw skeletons and update them
        /// </summary>
        protected override void ProcessAndUpdate()
        {
            // The local copy keeps the null check and the invocations on one subscriber list;
            // nothing is done without subscribers or pooled results.
            EventHandler<SkeletonDataFlowEventArg> handler = SkeletonUpdated;
            if (handler == null || resultPool.Count == 0)
            {
                return;
            }

            lock (this)
            {
                foreach (KeyValuePair<long, object[]> results in resultPool)
                {
                    foreach (object result in results.Value)
                    {
                        // Each null slot raises its own empty event and the scan moves on; with no
                        // break after a match, every matching list in a slot raises an event.
                        if (result == null)
                        {
                            handler(this, new SkeletonDataFlowEventArg(new Skeleton[0], results.Key));
                            continue;
                        }

                        if (result.GetType().Equals(typeof(List<KeyValuePair<int, Dictionary<OpenNI.SkeletonJoint, PositionInfo>>>)))
                        {
                            List<Skeleton> skeletons = new List<Skeleton>();
                            foreach (KeyValuePair<int, Dictionary<OpenNI.SkeletonJoint, PositionInfo>> skeleton in result as List<KeyValuePair<int, Dictionary<OpenNI.SkeletonJoint, PositionInfo>>>)
                            {
                                // Every joint defined in both enums gets an entry, so each emitted
                                // skeleton has the same keys; absent or zero-confidence joints use
                                // the position-less Joint constructor.
                                Dictionary<JointNameEnum, Joint> jointDictionary = new Dictionary<JointNameEnum, Joint>();
                                // Becomes true once any joint has non-zero confidence; a skeleton
                                // where it stays false is left out of the output.
                                bool result1 = false;
                                // Only JointNameEnum values whose integer also names an
                                // OpenNI.SkeletonJoint are mapped, so both enums must share
                                // numbering for those joints; a value with two names is taken once.
                                foreach (int jointInt in System.Enum.GetValues(typeof(JointNameEnum)).Cast<int>().Distinct())
                                {
                                    if (System.Enum.IsDefined(typeof(OpenNI.SkeletonJoint), jointInt))
                                    {
                                        if (skeleton.Value.ContainsKey((OpenNI.SkeletonJoint)jointInt))
                                        {
                                            PositionInfo positionInfo = skeleton.Value[(OpenNI.SkeletonJoint)jointInt];
                                            // Exact comparison with zero, so any positive
                                            // confidence, however small, counts as a tracked joint
                                            // with a position.
                                            if (positionInfo.Confidence == 0.0)
                                            {
                                                jointDictionary.Add((JointNameEnum)jointInt, new Joint(skeleton.Key, (JointNameEnum)jointInt));
                                            }
                                            else
                                            {
                                                float[] position = new[] { (float)positionInfo.PositionProjective.X, (float)positionInfo.PositionProjective.Y, (float)positionInfo.PositionProjective.Z };
                                                float[] realPosition = new[] { (float)positionInfo.PositionRealWorld.X, (float)positionInfo.PositionRealWorld.Y, (float)positionInfo.PositionRealWorld.Z };
                                                jointDictionary.Add((JointNameEnum)jointInt, new Joint(skeleton.Key, new Vector3(position), new Vector3(realPosition), (JointNameEnum)jointInt, positionInfo.IsOutOfCamera));
                                                result1 = true;
                                            }
                                        }
                                        else
                                        {
                                            jointDictionary.Add((JointNameEnum)jointInt, new Joint(skeleton.Key, (JointNameEnum)jointInt));
                                        }
                                    }
                                }

                                // For example, a user whose joints all have confidence 0 adds no
                                // Skeleton; if every user is like that, the event carries an empty
                                // array.
                                if (result1)
                                {
                                    // A pose name is attached only when the latest event listed
                                    // this user id.
                                    if (poses != null && poses.ContainsKey(skeleton.Key))
                                    {
                                        skeletons.Add(new Skeleton(skeleton.Key, jointDictionary, poses[skeleton.Key]));
                                    }
                                    else
                                    {
                                        skeletons.Add(new Skeleton(skeleton.Key, jointDictionary));
                                    }
                                }
                            }

                            // Both branches raise an event, so subscribers get one per matching
                            // result even when no skeleton qualified.
                            if (skeletons.Count > 0)
                            {
                                handler(this, new SkeletonDataFlowEventArg(skeletons.ToArray(), results.Key));
                            }
                            else
                            {
                                handler(this, new SkeletonDataFlowEventArg(new Skeleton[0], results.Key));
                            }


                        }

                    }
                }

                // Empties the dictionary object the last event supplied, so a pose is applied in
                // at most one pass unless a new event brings it again.
                if (poses != null) poses.Clear();
            }
        }
    }
}
