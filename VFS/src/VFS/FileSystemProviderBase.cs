namespace VFS
{
    /// <summary>
    /// A store of folders and files addressed by relative names, in place of the disk. A project
    /// kept in a folder has none; the editors then use System.IO.
    /// </summary>
    public abstract class FileSystemProviderBase
    {
        /// <summary>Creates the folder name under parent (under the root when parent is null).</summary>
        public abstract void CreateFolder(FileManagerFolder parent, string name);

        public abstract bool Exists(FileManagerFolder folder);

        public abstract bool Exists(FileManagerFile file);

        /// <summary>The content of the file.</summary>
        public abstract byte[] ReadFile(FileManagerFile file);
    }

    /// <summary>A folder or file of a provider, by its name relative to the provider's root.</summary>
    public abstract class FileManagerItem
    {
        protected FileManagerItem(FileSystemProviderBase provider, string relativeName)
        {
            Provider = provider;
            RelativeName = relativeName;
        }

        public FileSystemProviderBase Provider { get; }

        public string RelativeName { get; }
    }

    public class FileManagerFolder : FileManagerItem
    {
        public FileManagerFolder(FileSystemProviderBase provider, string relativeName) : base(provider, relativeName) { }
    }

    public class FileManagerFile : FileManagerItem
    {
        public FileManagerFile(FileSystemProviderBase provider, string relativeName) : base(provider, relativeName) { }
    }
}
