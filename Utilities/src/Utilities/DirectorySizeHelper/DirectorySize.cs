using System.IO;
using System.Linq;

namespace Utilities.DirectorySizeHelper
{
    /// <summary>
    /// The total size of the files of a folder that match a pattern, measured when created, and
    /// the removal of the oldest of them.
    /// </summary>
    public class DirectorySize
    {
        private readonly string path;
        private readonly string searchPattern;

        public DirectorySize(string path, string searchPattern)
        {
            this.path = path;
            this.searchPattern = searchPattern;
            LastBytesSize = Files().Sum(f => f.Length);
        }

        /// <summary>
        /// The size in bytes of the matching files at the last measure.
        /// </summary>
        public long LastBytesSize { get; private set; }

        /// <summary>
        /// Deletes the oldest matching files until at least bytesToRemove bytes are gone, or none
        /// is left. Returns the bytes removed; LastBytesSize drops by as much.
        /// </summary>
        public long DischargeOldestFiles(long bytesToRemove)
        {
            long removed = 0L;
            foreach (FileInfo file in Files().OrderBy(f => f.LastWriteTimeUtc))
            {
                if (removed >= bytesToRemove)
                    break;
                long length = file.Length;
                try
                {
                    file.Delete();
                    removed += length;
                }
                catch (IOException)
                {
                }
            }
            LastBytesSize -= removed;
            return removed;
        }

        private FileInfo[] Files()
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            return directory.Exists ? directory.GetFiles(searchPattern, SearchOption.TopDirectoryOnly) : new FileInfo[0];
        }
    }
}
