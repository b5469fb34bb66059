/*
 * Forwards images from SignalR clients to an external detection service over NetMQ, then relays
 * its results back to the client. asyncDetectionRequest keeps at most one pending image per page
 * id, updates that page's status and wakes the dispatch loop. The first call also connects the
 * sockets and starts two background loops. ImageDispatch sends pending images one at a time over a
 * request socket. ListenRequests receives results on a response socket, renames detected screens
 * from configuration and pushes them to the client registered for the page. All state is static
 * and shared across pages, and each dictionary is guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebNExTHMI.PlatformComponents;



namespace WebNExTHMI.ImageDetection
{
    public abstract partial class DetectionProcessor
    {
        /// <summary>
        /// Request socket to the detection service; ImageDispatch replaces it when a reply does not
        /// arrive in time.
        /// </summary>
        private static RequestSocket _requester = new RequestSocket();
        /// <summary>
        /// Bound at start-up to receive detection results; ListenRequests is its only reader.
        /// </summary>
        private static ResponseSocket _responder = new ResponseSocket();
        private static PublisherSocket _publisher;
        private static SubscriberSocket _subscriber;

        /// <summary>
        /// Latest not-yet-sent image per page id; a newer image for the same page replaces the
        /// older one, which is counted as lost.
        /// </summary>
        private static Dictionary<string, ImageReq> _unsentImages = new Dictionary<string, ImageReq>();

        /// <summary>
        /// Keyed by page id, not by connection id; the first client registered for a page is kept
        /// until removeDetectionRequest.
        /// </summary>
        private static Dictionary<string, IClientProxy> _cIdToClient = new Dictionary<string, IClientProxy>();
        private static Dictionary<string, DetectionProcessStatus> _pIdToStatus = new Dictionary<string, DetectionProcessStatus>();

        /// <summary>
        /// Signals ImageDispatch that images are waiting; several Set calls before the loop wakes
        /// collapse into one wake-up, which is enough because the loop drains the whole queue.
        /// </summary>
        private static readonly AutoResetEvent _autoReset = new AutoResetEvent(false);

        private static bool DPConnectionStarted = false;

        /// <summary>
        /// Set once at connection start from the configured timeout; used both to flag a page as on
        /// timeout and as the wait for a reply.
        /// </summary>
        private static TimeSpan MaxTimeSpanImageSend;

        public partial class ImageReq
        {
            private byte[] _image;
            private string _connectionId;
            private int _id;
            private string _pId;
            private IClientProxy _client;
            private DateTime _timeStamp;

            /// <summary>
            /// Copies the image, connection id, id and page id from the given request.
            /// </summary>
            public ImageReq(ImageReq im)
            {
                this._image = im.image();
                _connectionId = im.connectionId();

                _id = im.id();

                _pId = im.pageId();
            }

            public int id()
            {
                return _id;
            }

            public string connectionId()
            {
                return _connectionId;
            }

            public byte[] image()
            {
                return _image;
            }

            public string pageId()
            {
                return _pId;
            }

            /// <summary>
            /// True when more seconds than the configured timeout have passed since the request's
            /// time stamp; ImageDispatch drops such images.
            /// </summary>
            public bool IsExpired()
            {
                TimeSpan dt = DateTime.UtcNow - _timeStamp;

                return dt.TotalSeconds > PlatformComponents.PlatformComponents.TensorFlowTimeoutSec;
            }
           
        }

        /// <summary>
        /// Forgets everything held for a page: its client, any pending image and its status. Each
        /// dictionary is locked separately, so a concurrent request may re-add entries between the
        /// steps.
        /// </summary>
        internal static void removeDetectionRequest(string pageId)
        {
            lock (_cIdToClient)
            {
                if (_cIdToClient.ContainsKey(pageId))
                {
                    _cIdToClient.Remove(pageId);
                }
            }

            lock (_unsentImages)
            {
                if (_unsentImages.ContainsKey(pageId))
                {
                    _unsentImages.Remove(pageId);
                }
            }

            lock (_pIdToStatus)
            {
                if (_pIdToStatus.ContainsKey(pageId))
                {
                    _pIdToStatus.Remove(pageId);
                }
            }
        }

        /// <summary>
        /// Called for each incoming image; returns the page's shared status object, which the
        /// background loops keep updating after this returns.
        /// </summary>
        internal static DetectionProcessStatus asyncDetectionRequest(byte[] pImage, string pageId, IClientProxy client, int id, string connectionId)
        {
            //  Process Status
            DetectionProcessStatus status = null;

            lock (_pIdToStatus)
            {
                if (!_pIdToStatus.ContainsKey(pageId))
                {
                    _pIdToStatus.Add(pageId, new DetectionProcessStatus());
                }

                status = _pIdToStatus[pageId];
            }

            try
            {
                // If the last send was longer ago than the timeout (e.g. 7 s with a 5 s timeout),
                // the page is marked on timeout, otherwise the flag is cleared. A missing or
                // unparsable time throws, and the empty catch leaves the flag unchanged.
                DateTime dt = DateTime.Parse(status.lastSentImageTime);

                // set time waiting for a reply
                status.isOnTimeout = ((DateTime.UtcNow - dt) > MaxTimeSpanImageSend) ? true : false;
            }
            catch
            {
            }

            // Only the first call does any work; a connect or bind error is written to this page's
            // status.
            InitiateDetectionProcessConnection(status);

            // Save Connection, Page Id 
            lock (_cIdToClient)
            {
                if (!_cIdToClient.ContainsKey(pageId))
                {
                    _cIdToClient.Add(pageId, client);
                }
            }

            ImageReq img = new ImageReq(
                pImage,
                pageId,
                client,
                id, 
                connectionId);

            // Publish image queue 
            lock (_unsentImages)
            {
                // Only the newest image per page is kept: three requests before the dispatcher
                // wakes give one send and raise nLostImages by two.
                if (_unsentImages.ContainsKey(pageId))
                {
                    _unsentImages.Remove(pageId);

                    status.nLostImages = status.nLostImages + 1;
                }

                _unsentImages.Add(pageId, img);
            }

            _autoReset.Set();

            return status;
        }

        private static void InitiateDetectionProcessConnection(object status)
        {
            if (!DPConnectionStarted)
            {
                DPConnectionStarted = true;

                MaxTimeSpanImageSend = TimeSpan.FromSeconds(PlatformComponents.PlatformComponents.TensorFlowTimeoutSec);

                try
                {
                    _requester.Connect(PlatformComponents.PlatformComponents.TensorFlowConnectTo);

                    _responder.Bind(PlatformComponents.PlatformComponents.TensorFlowBindTo);
                }
                catch (Exception ex)
                {
                    ((DetectionProcessStatus)status).lastError = ex.Message;

                    return;
                }

                // Both loops run for the life of the process.
                Task.Run(new Action(ImageDispatch));

                Task.Run(new Action(ListenRequests));
            }

            return;
        }

        private static void ImageDispatch()
        {
            while(true)
            {
                _autoReset.WaitOne();

                Dictionary<string, ImageReq> image2Send;

                lock (_unsentImages)
                {
                    // Copies and clears the queue under the lock, so producers are not held up
                    // while images are sent.
                    image2Send = new Dictionary<string, ImageReq>(_unsentImages);

                    _unsentImages.Clear();
                }

                foreach (KeyValuePair<string, ImageReq> item in image2Send)
                {
                    DetectionProcessStatus processStatus;

                    lock (_pIdToStatus)
                    {
                        if (!_pIdToStatus.ContainsKey(item.Key))
                        {
                            _pIdToStatus.Add(item.Key, new DetectionProcessStatus());
                        }

                        processStatus = _pIdToStatus[item.Key];
                    }

                    ImageReq im = item.Value;

                    // A newer image for the page may have arrived since the copy; it is sent
                    // instead, and the one from the copy counts as lost.
                    lock (_unsentImages)
                    {
                        if (_unsentImages.ContainsKey(item.Key))
                        {
                            im = _unsentImages[item.Key];

                            _unsentImages.Remove(item.Key);

                            processStatus.nLostImages = processStatus.nLostImages + 1;
                        }
                    }


                    if (im.IsExpired())
                    {
                        processStatus.nExpiredImages = processStatus.nExpiredImages + 1;

                        continue;
                    }

                    try
                    {
                        // Recorded before sending; asyncDetectionRequest and ListenRequests parse
                        // this text back to measure timeouts and processing time.
                        processStatus.lastSentImageTime = DateTime.UtcNow.ToString();

                        // Three frames in order: image bytes, connection id, page id.
                        _requester.SendMoreFrame(im.image());
                        _requester.SendMoreFrame(im.connectionId());
                        _requester.SendFrame(im.pageId(), false);

                        // A request socket must receive a reply before it can send again. The
                        // reply content is not used. Without a reply within the timeout the
                        // socket is replaced, so the next image can still be sent.
                        string reply;
                        if (!_requester.TryReceiveFrameString(MaxTimeSpanImageSend, out reply))
                        {
                            _requester.Dispose();
                            _requester = new RequestSocket();
                            _requester.Connect(PlatformComponents.PlatformComponents.TensorFlowConnectTo);

                            throw new TimeoutException("No reply from the detection service.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any send failure or missing reply marks the page as on timeout and
                        // counts the image as lost; the loop continues with the next page.
                        processStatus.isOnTimeout = true;

                        processStatus.lastError = ex.Message;

                        processStatus.nLostImages = processStatus.nLostImages + 1;
                    }
                }
            }
        }

        private static void ListenRequests()
        {
            while(true)
            {
                // Expects the detection JSON in the first frame and the page id in the second.
                List<string> msg = _responder.ReceiveMultipartStrings();

                // A response socket must reply before it can receive again, so the empty reply is
                // sent at once, before any processing.
                _responder.SendFrame("", false);

                string pageId = msg[1];

                IClientProxy client;

                lock (_cIdToClient)
                {
                    if (_cIdToClient.ContainsKey(pageId))
                        client = _cIdToClient[pageId];
                    else
                        client = null;
                }

                if (client != null)
                {
                    // Each entry of the detections array has its detected_screen value replaced by
                    // the configured screen name before the JSON is forwarded.
                    JObject dets = JObject.Parse(msg[0]);

                    foreach (JToken det in dets["detections"])
                    {
                        // max ml screen naming configuration
                        string screen = PlatformComponents.PlatformComponents.GetConfigurationDetectedScreen((string)det["detected_screen"]);

                        det["detected_screen"] = new JValue(screen);
                    }

                    // Not awaited; the loop continues without waiting for delivery.
                    client.SendAsync(
                        "MlScreenDetected",
                        dets.ToString());
                }

                DetectionProcessStatus processStatus = null;

                lock (_pIdToStatus)
                {

                    if (_pIdToStatus.ContainsKey(pageId))
                        processStatus = _pIdToStatus[pageId];
                }

                // A page removed in the meantime has no status to update.
                if (processStatus == null)
                    continue;


                try
                {
                    // Processing time is the span from the last send for this page to the arrival
                    // of this result; e.g. sent at 12:00:01 and received at 12:00:03 gives 2000
                    // ms. A parse failure is ignored.
                    DateTime sent = DateTime.Parse(processStatus.lastSentImageTime);

                    processStatus.lastExecutionProcessedMs = (DateTime.UtcNow - sent).TotalMilliseconds;
                }
                catch
                {
                }
            }
        }
    }
}
