namespace IEC60870_5_104
{
    /// <summary>
    /// command qualifiers.
    /// </summary>
    public enum CommandQualifiers:byte
    {
        /// <summary>
        /// not used.
        /// </summary>
        NotUsedCQ = 0
        /// <summary>
        /// short pulse duration (circuit-breaker), duration determined by a systemparameterin the outstation.
        /// </summary>
        ,ShortPulse = 1
        /// <summary>
        /// long pulse duration, duration determined by a system parameter in the outstation.
        /// </summary>
        ,LongPulse = 2
        /// <summary>
        /// persistent output
        /// </summary>
        ,PersistentOutput = 3
    }
    /// <summary>
    /// command actions for set point commands.
    /// </summary>
    public enum CommandActions:byte
    {
        /// <summary>
        /// not used.
        /// </summary>
        NotUsedCA = 0
        /// <summary>
        /// step down.
        /// </summary>
        ,StepDown = 1
        /// <summary>
        ///  step up
        /// </summary>
        ,StepUp = 2
        /// <summary>
        /// output value.
        /// </summary>
        ,OutputValue = 3
    }

    /// <summary>
    /// parameter qualifiers.
    /// </summary>
    public enum ParamQualifiers:byte
    {
        /// <summary>
        /// not used.
        /// </summary>
        NotUsedPQ = 0
        /// <summary>
        /// threshold value.
        /// </summary>
        ,ThresholdValue = 1
        /// <summary>
        /// smoothing factor.
        /// </summary>
        ,SmoothingFactor = 2
        /// <summary>
        /// low limit.
        /// </summary>
        ,LowLimit = 3
        /// <summary>
        /// hight limit.
        /// </summary>
        ,HighLimit = 4
    }
}
