using System;
using System.IO;
using UFProjectManager;
using UFProjectManager.ComponentService;
using Platform.Tests;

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
            Folder = TestSupport.CopyOfSampleProject("EngineeringTests");
            Manager = new UFProjectManagerComponent();
            Document = (UFProjectDocument)Manager.GetDocument(new Uri(Path.Combine(Folder, "SampleProject.UFProject")));
        }

        public string Folder { get; }

        public UFProjectManagerComponent Manager { get; }

        public UFProjectDocument Document { get; }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
