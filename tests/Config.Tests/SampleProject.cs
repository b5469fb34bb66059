using System;
using System.IO;
using UFInterfaces.CoreHostComponents;
using UFProjectManager;
using UFProjectManager.ComponentService;
using UriResolver.ComponentService;

namespace Config.Tests
{
    /// <summary>
    /// A fresh copy of samples/SampleProject in a temp folder, opened as the programs open it:
    /// the project manager and the other components in one host.
    /// </summary>
    public sealed class SampleProject : IDisposable
    {
        public SampleProject(params UFInterfaces.IUFInterfaceBase[] components)
        {
            Folder = Path.Combine(Path.GetTempPath(), "ConfigTests", Guid.NewGuid().ToString("N"));
            Copy(Source, Folder);
            Host = new ComponentHost();
            Host.InternalComponents.Add(new UriResolverComponent());
            foreach (UFInterfaces.IUFInterfaceBase component in components)
                Host.Components.Add(component);
            Manager = new UFProjectManagerComponent();
            Host.Components.Add(Manager);
            Project = (UFProjectDocument)Manager.GetDocument(ProjectUri);
        }

        public static string Source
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

        public ComponentHost Host { get; }

        public UFProjectManagerComponent Manager { get; }

        public UFProjectDocument Project { get; }

        public Uri ProjectUri => new Uri(Path.Combine(Folder, "SampleProject.UFProject"));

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
