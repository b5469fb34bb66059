using System;
using System.IO;
using UFInterfaces.CoreHostComponents;
using UFProjectManager;
using UFProjectManager.ComponentService;
using UriResolver.ComponentService;
using Platform.Tests;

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
            Folder = TestSupport.CopyOfSampleProject("ConfigTests");
            Host = new ComponentHost();
            Host.InternalComponents.Add(new UriResolverComponent());
            foreach (UFInterfaces.IUFInterfaceBase component in components)
                Host.Components.Add(component);
            Manager = new UFProjectManagerComponent();
            Host.Components.Add(Manager);
            Project = (UFProjectDocument)Manager.GetDocument(ProjectUri);
        }

        public string Folder { get; }

        public ComponentHost Host { get; }

        public UFProjectManagerComponent Manager { get; }

        public UFProjectDocument Project { get; }

        public Uri ProjectUri => new Uri(Path.Combine(Folder, "SampleProject.UFProject"));

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
