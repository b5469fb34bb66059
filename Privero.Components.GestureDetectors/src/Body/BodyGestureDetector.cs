/*
 * Turns skeleton frames into per-user body gesture reports and hello-wave events. Skeleton updates
 * go into the base class's result pool under their timestamp. ProcessAndUpdate then walks the
 * pool, runs each skeleton through a GestureAnalyzer kept per user id, and raises
 * BodyGestureUpdated for every pooled entry. Both the handler and the processing pass lock the
 * instance, so they don't run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privero.Components.Common.Detectors;
using Privero.Components.Common;
using Privero.Components.Common.Gestures;
using Privero.Components.Common.Dataflow;

namespace Privero.Components.GestureDetectors.Body
{
    public class BodyGestureDetector : AbstractDetectorAndProducer
    {
        SkeletonProvider skeletonProvider;
        /// <summary>
        /// Keyed by UserId. Analyzers persist across frames because wave and embrace detection
        /// depend on earlier frames, and absent users are reset rather than removed.
        /// </summary>
        Dictionary<int, GestureAnalyzer> gestureAnalyzers;

        public BodyGestureDetector(SkeletonProvider skeletonProvider)
        {
            gestureAnalyzers = new Dictionary<int, GestureAnalyzer>();
            this.skeletonProvider = skeletonProvider;
            this.skeletonProvider.SkeletonUpdated += new EventHandler<SkeletonDataFlowEventArg>(OnSkeletonUpdated);
        }

        protected override void InitializeResultCollection()
        {
            base.InitializeResultCollection(new Type[] { typeof(Skeleton[]) });
        }

        public event EventHandler<BodyGestureDataFlowEventArg> BodyGestureUpdated;
        public event EventHandler<HelloWaveDataFlowEventArg> HelloWaveUpdated;

        void OnSkeletonUpdated(object sender, SkeletonDataFlowEventArg e)
        {
            lock (this)
            {
                // A null result is still recorded under its timestamp, and ProcessAndUpdate turns
                // an entry without skeletons into an empty gesture report.
                if (e.IsNullResult)
                    ReceiveAnyUpdate(null, typeof(Skeleton[]), e.TimeStamp);
                else
                    ReceiveAnyUpdate(e.Skeletons, typeof(Skeleton[]), e.TimeStamp);
            }
        }

        protected override void ProcessAndUpdate()
        {
            lock (this)
            {
                List<BodyGesture> bodyGestures = new List<BodyGesture>();
                foreach (KeyValuePair<long, object[]> result in resultPool)
                {
                    KeyValuePair<long, object[]> result0 = result;
                    bodyGestures.Clear();
                    List<object> outputs = result.Value.ToList<object>();
                    Skeleton[] skeletons = outputs.Find(s => s != null && s.GetType().Equals(typeof(Skeleton[]))) as Skeleton[];

                    if (skeletons == null)
                    {
                        if (BodyGestureUpdated != null)
                            BodyGestureUpdated(this, new BodyGestureDataFlowEventArg(new BodyGesture[0], result0.Key));
                        continue;
                    }

                    // These delegates are built once per entry, on the first skeleton, and they
                    // read the shared sk variable only when invoked. CheckHelloWave calls them
                    // within the same iteration, so the event carries the UserId of the skeleton
                    // being analyzed at that moment, with true for the right hand and false for
                    // the left.
                    GestureAnalyzer.GestureDelegate helloWaveRight = null;
                    GestureAnalyzer.GestureDelegate helloWaveLeft = null;

                    Skeleton sk;
                    foreach (Skeleton skeleton in skeletons)
                    {
                        sk = skeleton;
                        BodyGesture g = new BodyGesture(sk);
                        // A new user gets a fresh analyzer, which is stored back at the end of the
                        // iteration. Stamping it with the entry's key marks it as seen for the
                        // reset pass below and gives its hello-wave tracking a time axis.
                        GestureAnalyzer analyzer = gestureAnalyzers.ContainsKey(sk.UserId) ? gestureAnalyzers[sk.UserId] : new GestureAnalyzer(sk.UserId);
                        analyzer.TimeStamp = result0.Key;
                        GestureAnalyzer analyzer0 = analyzer;

                        if (helloWaveRight == null)
                            helloWaveRight = new GestureAnalyzer.GestureDelegate(() => { if (HelloWaveUpdated != null) HelloWaveUpdated(this, new HelloWaveDataFlowEventArg(sk.UserId, true, result0.Key)); });
                        GestureAnalyzer.GestureDelegate helloWaveRight0 = helloWaveRight;

                        if (helloWaveLeft == null)
                            helloWaveLeft = new GestureAnalyzer.GestureDelegate(() => { if (HelloWaveUpdated != null) HelloWaveUpdated(this, new HelloWaveDataFlowEventArg(sk.UserId, false, result0.Key)); });
                        GestureAnalyzer.GestureDelegate helloWaveLeft0 = helloWaveLeft;

                        analyzer0.CheckHelloWave(helloWaveRight0, helloWaveLeft0, sk);
                        analyzer.CheckGestureWave(() => { g.IsWavingLeft = true; }, () => { g.IsWavingRight = true; }, sk);
                        analyzer.CheckGesutreEmbrace(() => { g.IsEmbracing = true; }, sk);
                        gestureAnalyzers[sk.UserId] = analyzer;
                        bodyGestures.Add(g);
                    }

                    // Users absent from this entry lose their wave and embrace state, so a
                    // returning user starts from Unknown. Their hello-wave histories are left for
                    // HelloWaveStory's own gap check to reset.
                    foreach (GestureAnalyzer analyzer in gestureAnalyzers.Values)
                    {
                        if (analyzer.TimeStamp != result0.Key)
                            analyzer.Clear();
                    }

                    if (BodyGestureUpdated != null)
                        BodyGestureUpdated(this, new BodyGestureDataFlowEventArg(bodyGestures.ToArray(), result0.Key));
                }
            }
        }
    }
}
