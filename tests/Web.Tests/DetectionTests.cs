using System;
using System.Linq;
using NetMQ;
using NetMQ.Sockets;
using Newtonsoft.Json.Linq;
using WebNExTHMI.ImageDetection;
using Xunit;
using PC = WebNExTHMI.PlatformComponents.PlatformComponents;
using Platform.Tests;

namespace Web.Tests
{
    /// <summary>
    /// A page's image sent to the screen detector (a NetMQ request: image, connection, page) and
    /// the detector's answer (a request back: detections JSON, page) reaching the page's client as
    /// MlScreenDetected, its detected screen named as a screen of the project.
    /// </summary>
    [Collection("Hmi")]
    public class DetectionTests
    {
        public DetectionTests(HmiFixture hmi)
        {
        }

        [Fact]
        public void DetectedScreenReachesThePagesClient()
        {
            PC.TensorFlowConnectTo = "tcp://127.0.0.1:" + TestSupport.FreePort();
            PC.TensorFlowBindTo = "tcp://127.0.0.1:" + TestSupport.FreePort();
            PC.TensorFlowTimeoutSec = 30;
            var client = new RecordingClient();
            using var detector = new ResponseSocket();
            detector.Bind(PC.TensorFlowConnectTo);

            DetectionProcessStatus status = DetectionProcessor.asyncDetectionRequest(new byte[] { 1, 2, 3 }, "page1", client, 7, "connection1");

            Assert.Null(status.lastError);
            Assert.True(detector.TryReceiveFrameBytes(TimeSpan.FromSeconds(20), out byte[] image));
            Assert.Equal(new byte[] { 1, 2, 3 }, image);
            Assert.Equal("connection1", detector.ReceiveFrameString());
            Assert.Equal("page1", detector.ReceiveFrameString());
            detector.SendFrame("");

            using (var answer = new RequestSocket())
            {
                answer.Connect(PC.TensorFlowBindTo);
                answer.SendMoreFrame("{\"detections\": [{\"detected_screen\": \"Main\"}]}").SendFrame("page1");
                Assert.True(answer.TryReceiveFrameString(TimeSpan.FromSeconds(20), out _));
            }

            Assert.True(TestSupport.WaitFor(() => client.Messages.Any(m => m.Method == "MlScreenDetected"), 30000));
            var detections = JObject.Parse((string)client.Messages.First(m => m.Method == "MlScreenDetected").Args[0]);
            Assert.EndsWith("Main", ((string)detections["detections"][0]["detected_screen"]).Replace('\\', '/'));
        }
    }
}
