namespace RenbeTo.PlciDotNet
{
    /// <summary>
    /// The fixed numeric IDs of attributes, which represent characteristics of the remote device, 
    /// defined in the IEC 61131-3 Edition 3.0 2013.
    /// Attributes, that are allowed to be set, are marked 'W'.
    /// </summary>
    public enum StandardDeviceAttribute
    {
        /// <summary>
        /// Manufacturer of the remote device.
        /// </summary>
        Manufacturer = 0x0000,

        /// <summary>
        /// Product name of the remote device.
        /// </summary>
        ProductName = 0x0001, 
        
        /// <summary>
        /// Hardware version of the remote device.
        /// </summary>
        HardwareVersion = 0x0003, 
        
        /// <summary>
        /// Firmware version currently loaded on the remote device.
        /// </summary>
        FirmwareVersion = 0x0004,
        
        /// <summary>
        /// IEEE 32 bit value, which specifies the maximum memory available (in bytes).
        /// </summary>
        EClrMaxApplicationDataSize = 0x0005,
        
        /// <summary>
        /// IEEE 32 bit value, specifying the maximum amount of memory available.
        /// </summary>
        EClrMaxApplicationRetainDataSize = 0x0006,
        
        /// <summary>
        /// IEEE 32 bit value, which specifies the maximum memory space available (in bytes).
        /// </summary>
        EClrMaxApplicationProgramSize = 0x0007,
        
        /// <summary>
        /// String which specifies the CLR runtime version.
        /// </summary>
        EClrRuntimeVersion = 0x000B,
        
        /// <summary>
        /// IEEE 32 bit value that specifies the thread priority on the target system.
        /// This value is device specific and from host tool point of view, the values do not have any unit.
        /// Just higher values mean higher thread priority. The range itself is device specific.
        /// </summary>
        EClrThreadingPriorityLevel = 0x000F,
        
        /// <summary>
        /// IEEE 32 bit value, which specifies the amount of the free memory space in the retain memory (in bytes).
        /// </summary>
        EClrFreeApplicationDataSize = 0x4000,
        
        /// <summary>
        /// IEEE 32 bit value, that specifies the amount of free memory space of the retain memory declared for program code(in bytes).
        /// </summary>
        EClrFreeApplicationProgramSize = 0x4001,
        
        /// <summary>
        /// Source code of a strandadrd project is stored on the PLC memory. W
        /// </summary>
        SourceOnPlc = 0x4003,
        
        /// <summary>
        /// IEEE 32 bit value, that specifies the amount of free memory space of the retain memory declared for retain data(in bytes).
        /// </summary>
        EClrFreeRetainDataSize = 0x4005,
        
        /// <summary>
        /// IEEE 32 bit value, that specifies an unique application identifier; e.g. this value can be used for loading and storing different retain sets.
        /// </summary>
        Identity = 0x4006,
        
        /// <summary>
        /// The software image is stored to Flash by Code Genaretor.
        /// </summary>
        ImageOnPlc = 0x4008,
        
        /// <summary>
        /// IEEE 32 bit value, which represents the CRC of the whole software image (without header).
        /// </summary>
        EClrMetaCrc = 0x400B,
        
        /// <summary>
        /// String, which specify the compilation time of the software image.
        /// </summary>
        EClrImageTime = 0x400D,
        
        /// <summary>
        /// String, which specify the name of the Boot Project.
        /// </summary>
        EClrBootProjName = 0x400E,
        
        /// <summary>
        /// Read the state of the PLC: Stopped, starting, running or halted.
        /// </summary>
        PlcState = 0x4E19
    }
}
