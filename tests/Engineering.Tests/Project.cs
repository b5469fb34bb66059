using System;
using System.IO;
using UFProjectManager;
using UFProjectManager.ComponentService;

namespace Engineering.Tests
{
    /// <summary>
    /// A fresh copy of samples/SampleProject in a temp folder, opened by the project manager as a
    /// script host hands it to the engineering API.
    /// </summary>
    public sealed class Project : IDisposable
    {
        public Project()
        {
            Folder = Path.Combine(Path.GetTempPath(), "EngineeringTests", Guid.NewGuid().ToString("N"));
            Copy(Source, Folder);
            Manager = new UFProjectManagerComponent();
            Document = (UFProjectDocument)Manager.GetDocument(new Uri(Path.Combine(Folder, "SampleProject.UFProject")));
        }

        static string Source
        {
            get
            {
                for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "samples", "SampleProject");
                    if (Directory.Exists(candidate))
                        return candidate;
                }
                throw new DirectoryNotFoundException("samples/SampleProject");
            }
        }

        public string Folder { get; }

        public UFProjectManagerComponent Manager { get; }

        public UFProjectDocument Document { get; }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
