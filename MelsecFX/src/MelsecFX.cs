namespace MelsecFX
{
	/// <summary>
	/// 三菱 Fx PLC
	/// </summary>
    public enum MelsecFXCommandCode : byte
    {
        /// <summary>
        /// 非法命令
        /// </summary>
        Command_Invalid = 0,
        /// <summary>
        /// 读字节命令
        /// </summary>
        Command_Read_Bytes = 0x30,
        /// <summary>
        /// 写字节命令
        /// </summary>
        Command_Write_Bytes = 0x31,
        /// <summary>
        /// 强制置ON命令
        /// </summary>
        Command_Write_BitOn = 0x37,
        /// <summary>
        /// 强制置OFF命令
        /// </summary>
        Command_Write_BitOff = 0x38
    }
    /// <summary>
    /// 错误结果代码
    /// </summary>
    public enum MelsecFXErrorCodes
    {
        /// <summary>
        /// 对于输出命令的响应(写)为NAK响应，一般是通讯帧格式不正确错误
        /// </summary>
        ErrorCodeNakReplyToOutputCommand = 1000,
        /// <summary>
        /// 对于输入命令(读) 的响应为NAK响应，一般是读取的数据点数量太多
        /// </summary>
        ErrorCodeNakReplyToInputRequest = 1001,
        /// <summary>
        /// 不完整的帧
        /// </summary>
        ErrorCodeIncompleteFrame = 1002,
        /// <summary>
        /// 字符STX错误
        /// </summary>
        ErrorCodeStx = 1003,
        /// <summary>
        /// 字符ETX错误
        /// </summary>
        ErrorCodeEtx = 1004,
        /// <summary>
        /// 校验错误
        /// </summary>
        ErrorCodeFcs = 1005
    };
    /// <summary>
    /// 三菱的PLC类型
    /// </summary>
    public enum MelsecFXPLCType
    {
		/// <summary>
		/// FX系列PLC
		/// </summary>
        FX,
		/// <summary>
		/// FX2N系列PLC
		/// </summary>
        FX2N,
		/// <summary>
		/// FX3U系列PLC
		/// </summary>
        FX3U
    }
}
