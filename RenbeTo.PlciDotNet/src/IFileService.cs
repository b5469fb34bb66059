namespace RenbeTo.PlciDotNet
{
    using System;

    /// <summary>
    /// The interface for the remote device file services.
    /// </summary>
    public interface IFileService : System.IDisposable
    {
        /// <summary>
        /// Opens a file for read on the device. 
        /// </summary>
        /// <param name="fileName">The file name, including the path.</param>
        /// <returns>A file handle.</returns>
        int OpenRead(String fileName);

        /// <summary>
        /// Opens a file for write transfer in the root directory of the device.
        /// </summary>
        /// <param name="fileName">The file name, including the path.</param>
        /// <returns>A file handle.</returns>
        int OpenWrite(String fileName);

        /// <summary>
        /// Transfers a certain amount of bytes from the device to the host.
        /// </summary>
        /// <param name="fileHandle">Handle to the file.</param>
        /// <param name="data">Byte array that contains the contents of the read bytes.</param>
        /// <param name="lengthToRead">The length of this data structure must be at least 1 byte.</param>
        /// <returns>True: The reading process has reached the end of file; otherwise, false.</returns>
        bool Read(int fileHandle, out byte[] data, int lengthToRead);

        /// <summary>
        /// Transfers a certain amount of bytes from the host to the device.
        /// </summary>
        /// <param name="fileHandle">Handle to the file.</param>
        /// <param name="data">Byte array that contains the contents for the host to the device.</param>
        void Write(int fileHandle, byte[] data);

        /// <summary>
        /// Close a file handle.
        /// </summary>
        /// <param name="fileHandle">The file handle to be closed.</param>
        void Close(int fileHandle);

        /// <summary>
        /// Removes a file from a device.
        /// </summary>
        /// <param name="fileName">The full path to the file.</param>
        void RemoveFile(String fileName);

        /// <summary>
        /// Gets the maximum data transfer size during the write or read.
        /// </summary>
        /// <returns>Paket size.</returns>
        uint GetTransferPaketSize();
    }
}
