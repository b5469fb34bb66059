using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentManager.ComponentService;
using UFInterfaces;
using UFProjectManager;
using UFUserEditor.ComponentService;
using Xunit;

namespace Config.Tests
{
    [Collection("Data sinks")]
    public class ProjectTests : IDisposable
    {
        /// <summary>
        /// Stands for the recipe manager (not built here): records what the project asks of it.
        /// </summary>
        sealed class RecipeManager : IDocumentManager, IUFInterfaceBase
        {
            public readonly List<string> Calls = new List<string>();
            public void Initialize() { }
            public void Execute(Uri uri, IDocument parent, ExecutionMode mode, object Context) => Calls.Add($"Execute {uri.OriginalString} {((IDocument)parent).Title} {mode}");
            public void PreTerminate(Uri uri, IDocument parent) => Calls.Add($"PreTerminate {parent.Title}");
            public void Terminate(Uri uri, IDocument parent) => Calls.Add($"Terminate {parent.Title}");
            public IDocument GetDocument(Uri uri) => null;
            public IDocument GetChildDocument(Uri uri) => null;
            public string TypeTitle => "Recipe";
            public string TypeLabel => "Recipes";
            public string TypeScheme => "UFRecipeEditor";
            public string FileType => ".UFRecipe";
            public string FileName => "Recipe";
            public string[] SaveAsFileExtensions => null;
            public bool isMultipleResource => true;
            public bool IsStartupControllerAware => true;
            public Type DocumentType => typeof(object);
        }

        readonly RecipeManager recipes = new RecipeManager();
        readonly UFUserEditorManagerComponent users = new UFUserEditorManagerComponent();
        readonly SampleProject sample;

        public ProjectTests()
        {
            sample = new SampleProject(users, recipes);
        }

        public void Dispose()
        {
            sample.Dispose();
        }

        UFProjectDocument Child => (UFProjectDocument)sample.Manager.GetDocument(new Uri(Path.Combine(sample.Folder, "Child", "Child.UFProject")));

        [Fact]
        public void ExecuteRunsTheManagersTheStartupLogicsAndTheChildrenThenTerminateStopsThem()
        {
            sample.Manager.Execute(sample.ProjectUri, null, ExecutionMode.Interactive, null);

            Assert.True(sample.Project.ProjectStatus.Running);
            Assert.False(sample.Project.ProjectStatus.Starting);
            Assert.True(Child.ProjectStatus.Running);
            Assert.NotNull(users.GetDocument(new Uri(sample.Folder)));
            Assert.Equal(new[] {
                $"Execute {sample.Folder} SampleProject iMagPRO1",
                "Execute Recipes/Recipe1.UFRecipe SampleProject Interactive",
                $"Execute {Path.Combine(sample.Folder, "Child")} Child iMagPRO1" }, recipes.Calls);
            Assert.Equal(2, sample.Manager.GetActiveProjects().Count());
            Assert.Equal(Path.Combine(sample.Folder, "Screens", "Main.xaml"), sample.Manager.GetStartupScreen(sample.ProjectUri.LocalPath).LocalPath);

            recipes.Calls.Clear();
            sample.Manager.Terminate(sample.ProjectUri, null);

            Assert.False(sample.Project.ProjectStatus.Running);
            Assert.False(sample.Project.ProjectStatus.Terminating);
            Assert.False(Child.ProjectStatus.Running);
            Assert.Null(users.GetDocument(new Uri(sample.Folder)));
            Assert.Equal(new[] { "PreTerminate Child", "Terminate Child", "PreTerminate SampleProject", "Terminate SampleProject" }, recipes.Calls);
        }

        [Fact]
        public void InDesignModeOnlyAStartableChildRuns()
        {
            sample.Manager.Execute(sample.ProjectUri, null, ExecutionMode.Design, null);

            Assert.True(sample.Project.ProjectStatus.Running);
            Assert.Null(users.GetDocument(new Uri(sample.Folder)));
            Assert.Equal(new[] { $"Execute {Path.Combine(sample.Folder, "Child")} Child iMagPRO1" }, recipes.Calls);
        }

        [Fact]
        public void ProjectResolvesPathsAgainstItsFolder()
        {
            Uri absolute = sample.Project.MakeAbosoluteUri(new Uri("Screens\\Main.xaml", UriKind.Relative));
            Assert.Equal(Path.Combine(sample.Folder, "Screens", "Main.xaml"), absolute.LocalPath);
            Assert.Equal("Screens/Main.xaml", sample.Project.MakeRelativeUri(absolute).OriginalString.Replace('\\', '/'));
            Assert.Same(sample.Project, sample.Project.UpdateParentFromUri(new Uri("Screens/Main.xaml", UriKind.Relative)));
        }
    }
}
