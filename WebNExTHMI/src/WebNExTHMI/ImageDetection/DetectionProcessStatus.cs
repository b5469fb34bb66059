namespace WebNExTHMI.ImageDetection
{
    /// <summary>
    /// The state of the screen detection of one page: when its last image went out, how many
    /// were lost or expired, the last error and how long the last detection took.
    /// </summary>
    public class DetectionProcessStatus
    {
        public string lastSentImageTime;
        public bool isOnTimeout;
        public int nLostImages;
        public int nExpiredImages;
        public string lastError;
        public double lastExecutionProcessedMs;
    }
}
